/*
 * Shows one selectable minor empire in a list, with its localized name, its large portrait and,
 * when it is already assimilated, a status line. The toggle reports a selection to the client
 * object through OnSelectItemCB, with the empire as data. OnDestroy drops those references.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class MinorFactionItem : MonoBehaviour
{
	public AgeTransform AgeTransform;
	public AgePrimitiveImage FactionPortrait;
	public AgePrimitiveLabel FactionName;
	public AgeControlToggle Toggle;
	public AgeTransform StatusGroup;
	public AgePrimitiveLabel StatusName;

	public MinorEmpire MinorEmpire
	{
		get;
		set;
	}

	public void SetupFactionItem(MinorEmpire minorEmpire, bool assimilated, int originSlot, int assimilationSlot, GameObject client)
	{
		this.MinorEmpire = minorEmpire;

		IGuiService guiService = Services.GetService<IGuiService>();
		IGuiPanelHelper guiPanelHelper = guiService.GuiPanelHelper;
		Faction faction = this.MinorEmpire.Faction;
		GuiElement guiElement;
		// Without a GUI element, the raw faction name is shown and the portrait is cleared.
		if (guiPanelHelper.TryGetGuiElement(faction.Name, out guiElement))
		{
			this.FactionName.Text = guiElement.Title;

			Texture2D icon;
			if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Large, out icon))
			{
				this.FactionPortrait.Image = icon;
			}
			else
			{
				this.FactionPortrait.Image = null;
			}
		}
		else
		{
			this.FactionName.Text = faction.Name;
			this.FactionPortrait.Image = null;
		}

		this.StatusGroup.Visible = assimilated;
		if (assimilated)
		{
			// Assimilation into this same slot keeps the item enabled. Assimilation elsewhere
			// disables it and names the other slot one-based, so assimilationSlot 2 reads as slot
			// 3.
			if (originSlot == assimilationSlot)
			{
				this.StatusName.Text = "%MinorRaceCurrentlyAssimilatedTitle";
				this.AgeTransform.Enable = true;
			}
			else
			{
				this.StatusName.Text = AgeLocalizer.Instance.LocalizeString("%MinorRaceAssignedToSlotFormat").Replace("$Slot", (assimilationSlot + 1).ToString());
				this.AgeTransform.Enable = false;
			}
		}
		else
		{
			this.AgeTransform.Enable = true;
		}

		Toggle.OnSwitchObject = client;
		Toggle.OnSwitchMethod = "OnSelectItemCB";
		Toggle.OnSwitchDataObject = this.MinorEmpire;
	}

	protected void OnDestroy()
	{
		// Clearing these stops the toggle from calling into the client or holding the empire after
		// destruction.
		Toggle.OnSwitchObject = null;
		Toggle.OnSwitchDataObject = null;
	}
}
