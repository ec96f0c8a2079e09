/*
 * The list of an empire's armies, one ArmyLine an army. Show takes (unused, client): the lines
 * report selections to the client. The Disable* flags grey out the armies that cannot take a unit
 * transfer, a hero or that are in an encounter; EnforceRadio keeps only the line of
 * ArmyLine.CurrentArmy toggled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Table of the empire's armies used by the army selection modal.
/// </summary>
public class ArmyListPanel : GuiPanel
{
	public AgeTransform TitleGroup;
	public AgeTransform Background;
	public AgeTransform ArmiesTable;
	public Transform ArmyLinePrefab;

	private DepartmentOfDefense departmentOfDefense;
	private GameObject client;

	/// <summary>
	/// Set by the selection modal, whose list only selects armies.
	/// </summary>
	public bool ReadOnly { get; set; }

	public bool DisableArmiesWithoutSlotLeft { get; set; }

	public bool DisableArmiesWithLockedHeroAssigned { get; set; }

	public bool DisableArmiesInEncounter { get; set; }

	public void Bind(Empire empire)
	{
		this.departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
		if (base.IsVisible)
		{
			this.RefreshContent();
		}
	}

	public void Unbind()
	{
		this.UnbindLines();
		this.departmentOfDefense = null;
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		this.UnbindLines();
		IList<Army> armies = (this.departmentOfDefense != null) ? this.departmentOfDefense.Armies : new Army[0];
		this.ArmiesTable.ReserveChildren(armies.Count, this.ArmyLinePrefab, "Army");
		this.ArmiesTable.RefreshChildrenIList<Army>(armies, this.RefreshArmyLine, true, true);
	}

	public void EnforceRadio()
	{
		foreach (ArmyLine line in this.ArmiesTable.GetChildren<ArmyLine>(true))
		{
			line.SelectionToggle.State = (line.Army == ArmyLine.CurrentArmy);
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.client = (parameters.Length > 1) ? (parameters[1] as GameObject) : null;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.UnbindLines();
		yield return base.OnHide(instant);
	}

	private void RefreshArmyLine(AgeTransform tableItem, Army army, int index)
	{
		ArmyLine line = tableItem.GetComponent<ArmyLine>();
		line.Bind(army, this.client);
		line.RefreshContent();
		line.SelectionToggle.State = false;
		if (this.DisableArmiesWithoutSlotLeft)
		{
			line.DisableIfNoSlotLeft();
		}
		if (this.DisableArmiesWithLockedHeroAssigned)
		{
			line.DisableIfLockedHeroAssigned();
		}
		if (this.DisableArmiesInEncounter)
		{
			line.DisableIfInEncounter();
		}
	}

	private void UnbindLines()
	{
		foreach (ArmyLine line in this.ArmiesTable.GetChildren<ArmyLine>(false))
		{
			line.Unbind();
		}
	}
}
