/*
 * Shows the panel that announces a newly met major faction. The event name selects a description
 * template that the notification formats. The discovered empire's name is appended to the title,
 * and the faction description widget is bound to that empire's faction. The event is kept in a
 * field so that the show-location callback can later center the view on the discovery position and
 * close the panel. Hiding unbinds the faction widget, pairing the bind done on show.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System.Collections;
using UnityEngine;
public class NotificationPanelMajorFactionDiscovery : NotificationPanelBase {

    public AgeTransform DescriptionGroup;

    public AgeControlScrollView DescriptionSW;

    public AgePrimitiveLabel Description;

    public FactionGuiDescription FactionGuiDescription;

    public AgeControlButton ShowLocationButton;

    /// <summary>
    /// This field is set on show and read by OnShowLocationCB, and it is null until a discovery
    /// notification has been shown.
    /// </summary>
    protected EventMajorFactionDiscovery eventMajorFactionDiscovery;

    protected override IEnumerator OnHide(bool instant) {
        // The faction widget is released before the base hide coroutine runs.
        this.FactionGuiDescription.Unbind();

        yield return base.OnHide(instant);
    }

    protected override IEnumerator OnShow(params object[] parameters) {
        yield return base.OnShow(parameters);

        if (this.guiNotification != null && this.notificationItem != null) {
            this.SetHeader();

            var guiNotificationMajorFactionDiscovery = this.guiNotification as GuiNotificationMajorFactionDiscovery;
            if (guiNotificationMajorFactionDiscovery != null) {
                GuiElement descriptionGuiElement;
                if (this.GuiService.GuiPanelHelper.TryGetGuiElement(guiNotificationMajorFactionDiscovery.RaisedEvent.EventName, out descriptionGuiElement)) {
                    this.Description.Text = guiNotificationMajorFactionDiscovery.FormatDescription(descriptionGuiElement.Description, this.GuiService);
                    this.Description.AgeTransform.Height = DescriptionSW.Viewport.Height;
                }

                this.eventMajorFactionDiscovery = guiNotificationMajorFactionDiscovery.RaisedEvent as EventMajorFactionDiscovery;
                if (this.eventMajorFactionDiscovery != null && this.eventMajorFactionDiscovery.DiscoveredEmpire != null) {
                    
                    // Title
                    Title.Text += " : " + eventMajorFactionDiscovery.DiscoveredEmpire.LocalizedName;

                    var gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
                    var playerControllerRepository = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();

                    // The faction comes from the event, but the binding happens only when the game
                    // provides a player controller repository; otherwise the widget stays unbound.
                    if (playerControllerRepository != null) {
                        this.FactionGuiDescription.Bind(this.eventMajorFactionDiscovery.DiscoveredEmpire.Faction);
                        this.FactionGuiDescription.RefreshContent();
                    }
                }
            }
        }
    }

    public NotificationPanelMajorFactionDiscovery()
        : base() {
    }

    private void OnShowLocationCB(GameObject obj) {
        // Without a stored discovery event, a click does nothing and the panel stays open.
        if (this.eventMajorFactionDiscovery != null) {
            var viewService = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
            viewService.SelectAndCenter(this.eventMajorFactionDiscovery.DiscoveryPosition);
            // The panel closes after the view has been centered, and passing false asks for a hide
            // that is not instant.
            this.Hide(false);
        }
    }
}
