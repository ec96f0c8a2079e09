/*
 * Notification that a minor faction can be assimilated, tied to the minor faction choice panel.
 * LoadEvent refuses events that have no minor faction, and the description fills the format with
 * that faction's name as {0}. A click compares the active empire's minor faction slot count with
 * the number of factions it has already assimilated to decide which screen opens.
 */
using System;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GuiNotificationMinorFactionAssimilable : GuiNotification
{
	public GuiNotificationMinorFactionAssimilable()
	{
		base.GuiNotificationPanelType = typeof(MinorFactionChoiceModalPanel);
	}

	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		EventMinorFactionAssimilable eventMinorFactionAssimilable = base.RaisedEvent as EventMinorFactionAssimilable;
		if (eventMinorFactionAssimilable != null && eventMinorFactionAssimilable.MinorFaction != null)
		{
			return string.Format(AgeLocalizer.Instance.LocalizeString(baseFormat), eventMinorFactionAssimilable.MinorFaction.LocalizedName);
		}
		return "Invalid faction for assimilation";
	}

	public override bool LoadEvent(global::Cyrotor.Unity.Event.Event notification)
	{
		if (notification is EventMinorFactionAssimilable)
		{
			EventMinorFactionAssimilable eventMinorFactionAssimilable = notification as EventMinorFactionAssimilable;
			if (eventMinorFactionAssimilable != null && eventMinorFactionAssimilable.MinorFaction == null)
			{
				return false;
			}
			return base.LoadEvent(notification);
		}
		return false;
	}

	public override void OnItemClick(object itemDataUnused)
	{
		IGameService gameService = Services.GetService<IGameService>();
		IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
		Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
		// The slot count is a float property rounded to an integer.
		int slotCount = Mathf.RoundToInt(empire.GetPropertyValue(SimulationProperties.MinorFactionSlotCount));
		ReadOnlyCollection<Faction> assimilatedFactions = empire.GetAgency<DepartmentOfTheInterior>().AssimilatedFactions;
		// With 3 slots and 2 assimilated factions, the choice panel opens on slot 2, the first
		// free one. When every slot is taken, the empire screen opens instead.
		if (slotCount > assimilatedFactions.Count)
		{
			MinorFactionChoiceModalPanel guiPanel = base.GuiService.GetGuiPanel<MinorFactionChoiceModalPanel>();
			guiPanel.OriginSlot = assimilatedFactions.Count;
			// The panel's selection is reset before it is shown, so it opens with no faction
			// selected.
			guiPanel.SelectedMinorFaction = null;
			base.GuiService.Show(typeof(MinorFactionChoiceModalPanel), new object[0]);
		}
		else
		{
			base.GuiService.Show(typeof(GameEmpireScreen), new object[0]);
		}
	}
}
