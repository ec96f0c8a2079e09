/*
 * Fills the panel for a newly discovered minor faction. When shown, it takes the description from
 * the GUI element named after the raised event, appends the faction's localized name to the title,
 * and sets up the faction slot for the active player's empire. It keeps the event so the location
 * callback can centre the view on the discovery position. Hiding cleans up the slot before the
 * base hide runs.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.View;
using UnityEngine;

public class NotificationPanelMinorFactionDiscovery : NotificationPanelBase
{
	public AgeTransform DescriptionGroup;

	public AgeControlScrollView DescriptionSW;

	public AgePrimitiveLabel Description;

	public MinorFactionSlot MinorFactionSlot;

	public AgeControlButton ShowLocationButton;

	/// <summary>
	/// Set in OnShow and read by OnShowLocationCB; it stays null when the raised event is not a
	/// minor faction discovery.
	/// </summary>
	protected EventMinorFactionDiscovery eventMinorFactionDiscovery;

	protected override IEnumerator OnHide(bool instant)
	{
		this.MinorFactionSlot.Cleanup();
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (this.guiNotification != null && this.notificationItem != null)
		{
			base.SetHeader();
			GuiNotificationMinorFactionDiscovery guiNotificationMinorFactionDiscovery = this.guiNotification as GuiNotificationMinorFactionDiscovery;
			if (guiNotificationMinorFactionDiscovery != null)
			{
				GuiElement guiElement;
				if (base.GuiService.GuiPanelHelper.TryGetGuiElement(guiNotificationMinorFactionDiscovery.RaisedEvent.EventName, out guiElement))
				{
					// The description text is only replaced when a GUI element exists under the
					// event's name.
					this.Description.Text = guiElement.Description;
					((AgePrimitive)this.Description).AgeTransform.Height = this.DescriptionSW.Viewport.Height;
				}
				this.eventMinorFactionDiscovery = (guiNotificationMinorFactionDiscovery.RaisedEvent as EventMinorFactionDiscovery);
				if (this.eventMinorFactionDiscovery != null && this.eventMinorFactionDiscovery.MinorFaction != null)
				{
					// Adds to the title text left by SetHeader, giving the header text, then " :
					// ", then the faction name.
					this.Title.Text = this.Title.Text + " : " + this.eventMinorFactionDiscovery.MinorFaction.LocalizedName;
					IGameService service = Services.GetService<IGameService>();
					IPlayerControllerRepositoryService playerControllerRepositoryService = service.Game.Services.GetService<IPlayerControllerRepositoryService>();
					// Without the player controller repository the slot is not set up, though the
					// title already names the faction.
					if (playerControllerRepositoryService != null)
					{
						this.MinorFactionSlot.SetupFactionSlot(this.eventMinorFactionDiscovery.MinorFaction, 0, null, playerControllerRepositoryService.ActivePlayerController.Empire as Empire);
					}
				}
			}
		}
		yield break;
	}

	private void OnShowLocationCB(GameObject obj)
	{
		// Nothing happens and the panel stays open if OnShow found no discovery event.
		if (this.eventMinorFactionDiscovery != null)
		{
			IViewService service = Services.GetService<IViewService>();
			service.SelectAndCenter(this.eventMinorFactionDiscovery.DiscoveryPosition);
			base.Hide(false);
		}
	}
}
