using System.Collections.Generic;
using Cyrotor;
using UnityEngine;

/// <summary>
/// The row of category buttons above a FilteredSubPanelsContainer: one FilterToggle a category; selecting a category
/// switches its toggle on and the others off, shows its sub-panel alone and sends OnToggleFilter to the client, when it
/// has one (the negotiation's term panels have none).
/// </summary>
public class FilterTogglesContainer : MonoBehaviour
{
	public AgeTransform FiltersTable;

	public Transform FilterTogglePrefab;

	private GameObject client;

	public bool ShowLabels { get; set; } = true;

	public StaticString SelectedCategory { get; private set; }

	public List<FilterToggle> Filters { get; private set; } = new List<FilterToggle>();

	public void SetContent(List<StaticString> categories, string context, GameObject client)
	{
		this.client = client;
		this.SelectedCategory = null;
		this.FiltersTable.ReserveChildren(categories.Count, this.FilterTogglePrefab, "FilterToggle");
		this.Filters = this.FiltersTable.GetChildren().ConvertAll((AgeTransform child) => child.GetComponent<FilterToggle>());
		for (int index = 0; index < categories.Count; index++)
		{
			this.Filters[index].SetContent(categories[index], context, this, this.ShowLabels);
		}
		this.FiltersTable.ArrangeChildren();
	}

	public void UnsetContent()
	{
		for (int index = 0; index < this.Filters.Count; index++)
		{
			this.Filters[index].UnsetContent();
		}
		this.Filters.Clear();
		this.FiltersTable.DestroyAllChildren();
		this.SelectedCategory = null;
		this.client = null;
	}

	public FilterToggle GetFilter(StaticString category)
	{
		return this.Filters.Find((FilterToggle filter) => filter.Category == category);
	}

	/// <summary>
	/// Null selects nothing: every toggle goes off and every sub-panel hides.
	/// </summary>
	public void SelectCategory(StaticString category)
	{
		this.SelectedCategory = category;
		FilterToggle selectedFilter = null;
		for (int index = 0; index < this.Filters.Count; index++)
		{
			FilterToggle filter = this.Filters[index];
			bool selected = !StaticString.IsNullOrEmpty(category) && filter.Category == category;
			filter.Toggle.State = selected;
			if (selected)
			{
				selectedFilter = filter;
			}
			else if (filter.SubPanel != null && filter.SubPanel.IsVisible)
			{
				filter.SubPanel.Hide(true);
			}
		}
		if (selectedFilter != null)
		{
			if (selectedFilter.SubPanel != null && !selectedFilter.SubPanel.IsVisible)
			{
				selectedFilter.SubPanel.Show(this.client);
			}
			if (this.client != null)
			{
				this.client.SendMessage("OnToggleFilter", selectedFilter, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
