/*
 * Fills the notification panel for an empire's defeat with the event's description, the eliminated
 * empire's name after the header title, and its faction affinity's defeat image; other
 * notification types leave only the header.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Event;
using System.Collections;
using UnityEngine;

public class NotificationPanelEmpireDefeat : NotificationPanelBase
{
	public AgeControlScrollView DescriptionSW;

	public AgePrimitiveLabel Description;

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (this.guiNotification != null && this.notificationItem != null)
		{
			this.SetHeader();
			GuiNotificationEmpireDefeat guiNotificationEmpireDefeat = this.guiNotification as GuiNotificationEmpireDefeat;
			if (guiNotificationEmpireDefeat != null)
			{
				GuiElement guiElement;
				if (base.GuiService.GuiPanelHelper.TryGetGuiElement(guiNotificationEmpireDefeat.RaisedEvent.EventName, out guiElement))
				{
					this.Description.Text = guiNotificationEmpireDefeat.FormatDescription(guiElement.Description, base.GuiService);
					this.Description.AgeTransform.Height = this.DescriptionSW.Viewport.Height;
				}
				EventEmpireEliminated eventEmpireEliminated = guiNotificationEmpireDefeat.RaisedEvent as EventEmpireEliminated;
				if (eventEmpireEliminated != null && eventEmpireEliminated.EliminatedEmpire != null)
				{
					// The eliminated empire is cast to Empire without a check before its name and
					// faction are read.
					Empire eliminatedEmpire = eventEmpireEliminated.EliminatedEmpire as Empire;
					this.Title.Text = this.Title.Text + " : " + eliminatedEmpire.LocalizedName;
					Texture2D defeatTexture;
					if (base.GuiService.GuiPanelHelper.TryGetGuiElement(eliminatedEmpire.Faction.Affinity.Name, out guiElement) && base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.MoodDefeat, out defeatTexture))
					{
						this.ImmersiveImage.Image = defeatTexture;
					}
				}
			}
		}
		yield break;
	}
}
