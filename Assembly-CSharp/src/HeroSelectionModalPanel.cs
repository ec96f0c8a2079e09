/*
 * Lets the player pick one of his heroes for a garrison slot. Show takes the client GameObject,
 * which receives ValidateHeroChoice(Unit) when a hero is chosen. Heroes locked to their current
 * assignment are greyed out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Modal list of the empire's heroes.
/// </summary>
public class HeroSelectionModalPanel : GuiPlayerControllerModalPanel
{
	public AgeTransform HeroesTable;
	public Transform HeroLinePrefab;
	public AgeTransform SelectButton;

	private GameObject client;
	/// <summary>
	/// Cleared on every show and hide, so a reopened panel starts with no hero chosen and the
	/// Select button disabled.
	/// </summary>
	private Unit selectedHero;
	private DepartmentOfEducation departmentOfEducation;

	public override void Bind(Empire empire)
	{
		base.Bind(empire);
		this.departmentOfEducation = empire.GetAgency<DepartmentOfEducation>();
	}

	public override void Unbind()
	{
		this.departmentOfEducation = null;
		base.Unbind();
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		// With no bound department, the table is reserved for zero heroes and shows no lines.
		List<Unit> heroes = (this.departmentOfEducation != null) ? this.departmentOfEducation.Heroes : new List<Unit>();
		this.HeroesTable.ReserveChildren(heroes.Count, this.HeroLinePrefab, "Hero");
		// Each line sets its toggle from selectedHero, so this refresh leaves only the chosen
		// hero's toggle on after a change.
		this.HeroesTable.RefreshChildrenIList<Unit>(heroes, this.RefreshHeroLine, true, true);
		this.SelectButton.Enable = (this.selectedHero != null);
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.client = (parameters.Length > 0) ? (parameters[0] as GameObject) : null;
		this.selectedHero = null;
		this.RefreshContent();
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.client = null;
		this.selectedHero = null;
		yield return base.OnHide(instant);
	}

	private void RefreshHeroLine(AgeTransform tableItem, Unit hero, int index)
	{
		tableItem.GetComponent<AgePrimitiveLabel>().Text = hero.UnitDesign.LocalizedName;
		// A hero with locked turns remaining above zero gets a disabled line.
		tableItem.Enable = (DepartmentOfEducation.LockedRemainingTurns(hero) <= 0);
		AgeControlToggle toggle = tableItem.GetComponent<AgeControlToggle>();
		toggle.State = (hero == this.selectedHero);
		toggle.OnSwitchMethod = "OnSelectHeroCB";
		toggle.OnSwitchObject = base.gameObject;
		// The hero rides on the toggle, so OnSelectHeroCB can read it back from the toggle it
		// receives.
		toggle.OnSwitchDataObject = hero;
	}

	private void OnSelectHeroCB(GameObject obj)
	{
		AgeControlToggle toggle = obj.GetComponent<AgeControlToggle>();
		// Switching a toggle off clears the selection instead of returning to an earlier hero.
		this.selectedHero = toggle.State ? (toggle.OnSwitchDataObject as Unit) : null;
		this.RefreshContent();
	}

	private void OnSelectCB(GameObject obj)
	{
		if (this.selectedHero != null && this.client != null)
		{
			// The client receives the hero through SendMessage; the panel hides in every case,
			// even when nothing was sent.
			this.client.SendMessage("ValidateHeroChoice", this.selectedHero);
		}
		base.Hide(false);
	}

	private void OnCancelCB(GameObject obj)
	{
		base.Hide(false);
	}
}
