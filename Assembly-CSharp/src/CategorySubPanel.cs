using System.Collections;
using Cyrotor;
using UnityEngine;

/// <summary>
/// A sub-panel of a filtered container that shows one category: the container creates one for each category, shows it
/// while its filter is selected, and its selection changes go to the selection client (the GameObject given to Show,
/// else the container's owner).
/// </summary>
public class CategorySubPanel : GuiPanel
{
	protected StaticString category = StaticString.Empty;

	protected GameObject selectionClient;

	protected GameObject parent;

	protected FilterToggle correspondingFilter;

	public virtual StaticString Category
	{
		get
		{
			return this.category;
		}
		set
		{
			this.category = value;
		}
	}

	/// <summary>
	/// Links the sub-panel to the filter of its category and to the panel that owns the container.
	/// </summary>
	public void SetContent(StaticString category, FilterToggle filter, GameObject parent)
	{
		this.Category = category;
		this.correspondingFilter = filter;
		this.parent = parent;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		this.selectionClient = (parameters.Length > 0 && parameters[0] is GameObject) ? (GameObject)parameters[0] : this.parent;
		yield return base.OnShow(parameters);
	}

	protected override IEnumerator OnHide(bool instant)
	{
		yield return base.OnHide(instant);
		this.selectionClient = null;
	}
}
