using Cyrotor;
using UnityEngine;

/// <summary>
/// One category button of a FilterTogglesContainer: shows the category's name (when labels are shown) and how many
/// entries it holds, and hides itself when it holds none; a click selects its category.
/// </summary>
public class FilterToggle : MonoBehaviour
{
	public AgeTransform AgeTransform;

	public AgeControlToggle Toggle;

	public AgePrimitiveLabel Label;

	public AgePrimitiveLabel CountLabel;

	private FilterTogglesContainer container;

	private string title;

	public StaticString Category { get; private set; }

	public CategorySubPanel SubPanel { get; set; }

	/// <summary>
	/// The category's title is the localized "%{context}Category{category}Title".
	/// </summary>
	public void SetContent(StaticString category, string context, FilterTogglesContainer container, bool showLabel)
	{
		this.Category = category;
		this.container = container;
		this.title = AgeLocalizer.Instance.LocalizeString("%" + context + "Category" + category + "Title");
		this.Label.AgeTransform.Visible = showLabel;
		this.Label.Text = this.title;
		this.AgeTransform.AgeTooltip.Content = this.title;
		this.Toggle.State = false;
		this.Toggle.OnSwitchObject = base.gameObject;
		this.Toggle.OnSwitchMethod = "OnSwitchFilterCB";
		this.AgeTransform.Visible = true;
	}

	public void UnsetContent()
	{
		this.Toggle.OnSwitchObject = null;
		this.container = null;
		this.SubPanel = null;
		this.Category = null;
	}

	/// <summary>
	/// Shows the count of the category's entries; with hideIfEmpty an empty category's button is hidden.
	/// </summary>
	public void RefreshLabel(int count, bool hideIfEmpty)
	{
		this.CountLabel.Text = count.ToString();
		this.AgeTransform.Visible = !hideIfEmpty || count > 0;
	}

	private void OnSwitchFilterCB(GameObject obj)
	{
		if (this.container != null)
		{
			this.container.SelectCategory(this.Category);
		}
	}
}
