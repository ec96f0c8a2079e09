/*
 * Lists the garrison's standard units as rows of toggles and keeps the selected units in step with
 * them. RefreshContent rebuilds a GuiUnit for each unit, drops selected units that have left the
 * garrison, and fills the reserved rows through the delegate made in OnLoadGame. Each row's toggle
 * reports back through OnUnitToggle, which adds or removes that unit and then refreshes the
 * buttons.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;

/// <summary>
/// Leader panel that also lists the garrison's units, one toggle a unit; the toggled units are the
/// selection that the subclasses act on.
/// </summary>
public abstract class UnitListPanel : LeaderBasePanel
{
	public AgePrimitiveLabel Title;

	public AgeTransform UnitsTable;

	public Transform UnitPrefab;

	public AgeModifierPosition PositionModifier;

	/// <summary>
	/// Units the player has toggled on; RefreshContent prunes it to the garrison's current standard
	/// units.
	/// </summary>
	protected List<Unit> selectedUnits = new List<Unit>();

	private List<GuiUnit> guiUnits = new List<GuiUnit>();

	private AgeTransform.RefreshTableItem<GuiUnit> refreshGuiUnitDelegate;

	public Unit[] SelectUnits
	{
		get
		{
			// Returns a copy, so changes to the array leave the selection unchanged.
			return this.selectedUnits.ToArray();
		}
	}

	public virtual void Bind(IGarrison garrison, GameObject parent)
	{
		this.Bind(garrison);
	}

	public override void Bind(IGarrison garrison)
	{
		base.Bind(garrison);
		this.selectedUnits.Clear();
	}

	public override void Unbind()
	{
		this.selectedUnits.Clear();
		this.guiUnits.Clear();
		base.Unbind();
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		this.guiUnits = this.Garrison.StandardUnits.Select(unit => new GuiUnit(unit)).ToList();
		// Example: if three units are selected and one leaves the garrison, the next refresh keeps
		// two, so later orders name only units still present.
		this.selectedUnits.RemoveAll(unit => !this.Garrison.StandardUnits.Contains(unit));
		if (this.UnitsTable != null)
		{
			// Makes one row per unit from UnitPrefab before RefreshGuiUnit fills each row.
			this.UnitsTable.ReserveChildren(this.guiUnits.Count, this.UnitPrefab, "Unit");
			this.UnitsTable.RefreshChildrenIList<GuiUnit>(this.guiUnits, this.refreshGuiUnitDelegate, true, false);
		}
	}

	public void SelectAll()
	{
		this.selectedUnits.Clear();
		this.selectedUnits.AddRange(this.Garrison.StandardUnits);
		this.RefreshToggles();
	}

	public void UnselectAll()
	{
		this.selectedUnits.Clear();
		this.RefreshToggles();
		this.RefreshButtons();
	}

	/// <summary>
	/// Units may leave only the player's own garrison, outside an encounter, with a selection.
	/// </summary>
	protected bool CanTransferUnitsAndExplain()
	{
		return !this.IsOtherEmpire && !this.Garrison.IsInEncounter && this.selectedUnits.Count > 0;
	}

	/// <summary>
	/// Any unit may lead here; subclasses narrow it.
	/// </summary>
	protected override bool CheckLeaderAbility(Unit unit)
	{
		return unit != null;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		// Built once here and reused by every RefreshContent to fill each table row.
		this.refreshGuiUnitDelegate = new AgeTransform.RefreshTableItem<GuiUnit>(this.RefreshGuiUnit);
	}

	/// <summary>
	/// The panel is enabled again once a posted order is answered.
	/// </summary>
	protected void OnOrderResponse(object sender, TicketRaisedEventArgs args)
	{
		this.AgeTransform.Enable = true;
		this.RefreshContent();
	}

	private void RefreshGuiUnit(AgeTransform tableItem, GuiUnit guiUnit, int index)
	{
		UnitGuiItem unitGuiItem = tableItem.GetComponent<UnitGuiItem>();
		unitGuiItem.RefreshContent(guiUnit, base.gameObject, base.AgeTransform);
		// Rows are rebuilt on each refresh, so each toggle's state is set again from the
		// selection.
		unitGuiItem.UnitToggle.State = this.selectedUnits.Contains(guiUnit.Unit);
	}

	private void RefreshToggles()
	{
		if (this.UnitsTable == null)
		{
			return;
		}
		foreach (AgeTransform child in this.UnitsTable.GetChildren())
		{
			UnitGuiItem unitGuiItem = child.GetComponent<UnitGuiItem>();
			if (unitGuiItem != null && unitGuiItem.GuiUnit != null)
			{
				unitGuiItem.UnitToggle.State = this.selectedUnits.Contains(unitGuiItem.GuiUnit.Unit);
			}
		}
	}

	private void OnUnitToggle(GameObject obj)
	{
		AgeControlToggle toggle = obj.GetComponent<AgeControlToggle>();
		// The toggle's data object is the GuiUnit that UnitGuiItem.RefreshContent stored, hence
		// the cast.
		Unit unit = (toggle.OnSwitchDataObject as GuiUnit).Unit;
		// The Contains check keeps the list free of duplicates if the toggle reports "on" twice.
		if (toggle.State && !this.selectedUnits.Contains(unit))
		{
			this.selectedUnits.Add(unit);
		}
		else if (!toggle.State)
		{
			this.selectedUnits.Remove(unit);
		}
		this.RefreshButtons();
	}
}
