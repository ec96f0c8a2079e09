/*
 * Lists what the bound city can build and lets a click queue it. Bind and Unbind only set or clear
 * City, and the table is rebuilt in RefreshContent. That method keeps the available constructible
 * elements whose prerequisites the city meets, then fills one prefab item per element through
 * RefreshOption. OnLoad creates the delegate that RefreshContent hands to the table. Each item's
 * button carries its element, which OnOptionCB reads back to post a queue order for the city.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using UnityEngine;

/// <summary>
/// Collapsing list of what the bound city may build: one button a constructible whose prerequisites
/// the city meets; a click queues it in the city.
/// </summary>
public class CityOptionsPanel : GuiCollapsingPanel
{
	public AgeTransform OptionsTable;

	public Transform OptionPrefab;

	/// <summary>
	/// Emptied and refilled on every RefreshContent, and emptied on Unbind.
	/// </summary>
	private List<DepartmentOfIndustry.ConstructibleElement> options = new List<DepartmentOfIndustry.ConstructibleElement>();

	private AgeTransform.RefreshTableItem<DepartmentOfIndustry.ConstructibleElement> refreshOptionDelegate;

	public City City { get; private set; }

	/// <summary>
	/// While false, the panel stays collapsed.
	/// </summary>
	public bool AuthorizeExpand { get; set; }

	public void Bind(City city)
	{
		this.City = city;
	}

	public void Unbind()
	{
		this.City = null;
		this.options.Clear();
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		this.options.Clear();
		// Without a bound city the list stays empty, so the table is cut down to zero items.
		if (this.City != null)
		{
			DepartmentOfIndustry departmentOfIndustry = this.City.Empire.GetAgency<DepartmentOfIndustry>();
			this.options.AddRange(departmentOfIndustry.GetAvailableConstructibleElementsAsEnumerable().Where(element => DepartmentOfTheTreasury.CheckConstructiblePrerequisites(this.City, element, ConstructionFlags.Prerequisite)));
		}
		if (this.OptionsTable != null)
		{
			// One item is reserved per kept option before the table is filled.
			this.OptionsTable.ReserveChildren(this.options.Count, this.OptionPrefab, "Option");
			this.OptionsTable.RefreshChildrenIList<DepartmentOfIndustry.ConstructibleElement>(this.options, this.refreshOptionDelegate, true, false);
		}
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.refreshOptionDelegate = new AgeTransform.RefreshTableItem<DepartmentOfIndustry.ConstructibleElement>(this.RefreshOption);
	}

	protected override void OnCollapse(GameObject obj)
	{
		// Collapse and expand clicks are ignored while AuthorizeExpand is false.
		if (this.AuthorizeExpand)
		{
			base.OnCollapse(obj);
		}
	}

	private void RefreshOption(AgeTransform tableItem, DepartmentOfIndustry.ConstructibleElement element, int index)
	{
		AgeControlButton button = tableItem.GetComponent<AgeControlButton>();
		// The button calls OnOptionCB by name on this panel's object and carries the element as
		// its data.
		button.OnActivateObject = base.gameObject;
		button.OnActivateMethod = "OnOptionCB";
		button.OnActivateDataObject = element;
		AgePrimitiveLabel label = tableItem.GetComponentInChildren<AgePrimitiveLabel>();
		if (label != null)
		{
			// The localization key is built from the element name; for example, an element named
			// Mill gives "%MillTitle".
			label.Text = AgeLocalizer.Instance.LocalizeString("%" + element.Name + "Title");
		}
	}

	private void OnOptionCB(GameObject obj)
	{
		// The element comes back from the data object that RefreshOption set on the clicked
		// button.
		DepartmentOfIndustry.ConstructibleElement element = obj.GetComponent<AgeControlButton>().OnActivateDataObject as DepartmentOfIndustry.ConstructibleElement;
		OrderQueueConstruction order = new OrderQueueConstruction(this.City.Empire.Index, this.City.GUID, element, string.Empty);
		IPlayerControllerRepositoryService service = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
		service.ActivePlayerController.PostOrder(order);
	}
}
