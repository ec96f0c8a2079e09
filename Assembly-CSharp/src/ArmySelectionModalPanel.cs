/*
 * Lets the player pick one of their empire's armies and reports the choice to a client GameObject.
 * OnLoad creates an embedded read-only ArmyListPanel once, with its title and background hidden.
 * Bind hooks the empire's DepartmentOfDefense army-collection event and binds the list. OnShow
 * reads the client and a purpose string, sets the list's filters, shows the list and disables
 * Select. Toggling a line enables Select, and Select or a double-click sends the chosen army to
 * the client and hides the panel.
 */
using System;
using System.Collections;
using System.ComponentModel;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ArmySelectionModalPanel : GuiPlayerControllerModalPanel
{
	public Transform ArmyListPanelPrefab;

	public AgeTransform DockingPanel;

	public AgeTransform ArmyListFrame;

	public AgeTransform SelectButton;

	public AgeTransform CancelButton;

	private GameObject selectionValidatedClient;

	private ArmyListPanel armyListPanel;

	private DepartmentOfDefense departmentOfDefense;

	public override void Bind(Empire empire)
	{
		base.Bind(empire);
		departmentOfDefense = Empire.GetAgency<DepartmentOfDefense>();
		departmentOfDefense.ArmiesCollectionChange += ArmySelectionModalPanel_ArmiesCollectionChanged;
		armyListPanel.Bind(Empire);
	}

	public override void Unbind()
	{
		// The list and the event handler are released only while an empire is bound.
		if (Empire != null)
		{
			armyListPanel.Unbind();
			if (departmentOfDefense != null)
			{
				departmentOfDefense.ArmiesCollectionChange -= new CollectionChangeEventHandler(ArmySelectionModalPanel_ArmiesCollectionChanged);
				departmentOfDefense = null;
			}
		}
		base.Unbind();
	}

	protected override IEnumerator OnHide(bool instant)
	{
		armyListPanel.Hide();
		// Only the slot and hero filters are cleared here; DisableArmiesInEncounter keeps the
		// value last set in OnShow.
		armyListPanel.DisableArmiesWithoutSlotLeft = false;
		armyListPanel.DisableArmiesWithLockedHeroAssigned = false;
		yield return base.OnHide(instant);
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		armyListPanel = GuiPanel.Instanciate<ArmyListPanel>(ArmyListFrame, ArmyListPanelPrefab, "3ArmyListPanel");
		armyListPanel.ReadOnly = true;
		armyListPanel.TitleGroup.Visible = false;
		armyListPanel.Background.Visible = false;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (parameters.Length > 0)
		{
			selectionValidatedClient = (parameters[0] as GameObject);
		}
		if (parameters.Length > 1)
		{
			string purpose = parameters[1] as string;
			// "UnitTransfer" disables armies without a free slot, and "HeroAssignement" (spelled
			// as matched) disables armies with a locked hero. Either purpose also disables armies
			// in an encounter, and any other string clears all three filters.
			armyListPanel.DisableArmiesWithoutSlotLeft = (purpose == "UnitTransfer");
			armyListPanel.DisableArmiesWithLockedHeroAssigned = (purpose == "HeroAssignement");
			armyListPanel.DisableArmiesInEncounter = (purpose == "UnitTransfer" || purpose == "HeroAssignement");
		}
		armyListPanel.Show(null, base.gameObject);
		armyListPanel.RefreshContent();
		// Select stays disabled until OnToggleArmyLine runs.
		SelectButton.Enable = false;
	}

	protected override void OnUnload()
	{
		UnityEngine.Object.Destroy(armyListPanel);
		base.OnUnload();
	}

	private void ArmySelectionModalPanel_ArmiesCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		// Any change to the empire's army collection disables Select again, so a line has to be
		// toggled anew.
		SelectButton.Enable = false;
	}

	private void OnDoubleClickArmyLine()
	{
		OnSelectCB(null);
	}

	private void OnSelectCB(GameObject obj)
	{
		// Unity's SendMessage calls a method named ValidateArmyChoice on the client object's
		// components, passing ArmyLine.CurrentArmy.
		selectionValidatedClient.SendMessage("ValidateArmyChoice", ArmyLine.CurrentArmy);
		Hide();
	}

	private void OnToggleArmyLine()
	{
		SelectButton.Enable = true;
		armyListPanel.EnforceRadio();
	}

	private void OnCancelCB(GameObject obj)
	{
		HandleCancelRequest();
	}
}
