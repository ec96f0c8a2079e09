using System.Collections.Generic;
using Cyrotor;
using UnityEngine;

/// <summary>
/// Holds one CategorySubPanel a category, made from CategorySubPanelPrefab and linked to the category's button in
/// FiltersContainer (filled first), which shows the selected one.
/// </summary>
public class FilteredSubPanelsContainer : MonoBehaviour
{
	public AgeTransform SubPanelsTable;

	public Transform CategorySubPanelPrefab;

	public FilterTogglesContainer FiltersContainer;

	public List<CategorySubPanel> SubPanels { get; private set; } = new List<CategorySubPanel>();

	public void SetContent(List<StaticString> categories, GameObject parent)
	{
		this.SubPanelsTable.ReserveChildren(categories.Count, this.CategorySubPanelPrefab, "SubPanel");
		this.SubPanels = this.SubPanelsTable.GetChildren().ConvertAll((AgeTransform child) => child.GetComponent<CategorySubPanel>());
		for (int index = 0; index < categories.Count; index++)
		{
			FilterToggle filter = this.FiltersContainer.GetFilter(categories[index]);
			this.SubPanels[index].SetContent(categories[index], filter, parent);
			filter.SubPanel = this.SubPanels[index];
			this.SubPanels[index].Hide(true);
		}
	}

	public void UnsetContent()
	{
		for (int index = 0; index < this.SubPanels.Count; index++)
		{
			this.SubPanels[index].Hide(true);
		}
		this.SubPanels.Clear();
		this.SubPanelsTable.DestroyAllChildren();
	}
}
