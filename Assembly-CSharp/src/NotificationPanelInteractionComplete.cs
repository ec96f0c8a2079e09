/*
 * Fills the interaction-complete panel once the base show routine has finished. The event name
 * selects the description text, and the event type decides whether the reward area is shown. On
 * failure the reward group is hidden and the description loses its bottom margin. On success the
 * description's bottom margin is raised above the reward group, and the notification's droppables
 * are listed one per line.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using System.Collections;
using UnityEngine;
public class NotificationPanelInteractionComplete : NotificationPanelBase {

    public AgeTransform DescriptionGroup;

    public AgeControlScrollView DescriptionSW;

    public AgePrimitiveLabel Description;

    public AgeTransform RewardGroup;

    public AgePrimitiveLabel RewardText;

    protected override IEnumerator OnShow(params object[] parameters) {
        yield return base.OnShow(parameters);

        if (this.guiNotification != null && this.notificationItem != null) {
            this.SetHeader();

            var guiNotificationInteractionComplete = this.guiNotification as GuiNotificationInteractionComplete;
            if (guiNotificationInteractionComplete != null) {
                GuiElement descriptionGuiElement;
                if (this.GuiService.GuiPanelHelper.TryGetGuiElement(guiNotificationInteractionComplete.RaisedEvent.EventName, out descriptionGuiElement)) {
                    this.Description.Text = descriptionGuiElement.Description;
                    // The label takes the viewport's height so the text fills the visible part of
                    // the scroll view.
                    this.Description.AgeTransform.Height = DescriptionSW.Viewport.Height;
                }
                
                if (guiNotificationInteractionComplete.RaisedEvent is EventInteractionFailed) {
                    RewardGroup.Visible = false;
                    DescriptionGroup.PixelMarginBottom = 0.0f;
                }
                else if (guiNotificationInteractionComplete.RaisedEvent is EventInteractionSucceeded) {
                    RewardGroup.Visible = true;
                    // The margin is the reward group's height plus a gap of 2 pixels, which is
                    // scaled in high definition; for example, a group 40 high with a factor of 1.5
                    // gives 40 + 3 = 43.
                    DescriptionGroup.PixelMarginBottom = RewardGroup.Height + 2.0f * (AgeUtils.HighDefinition ? AgeUtils.HighDefinitionFactor : 1.0f);

                    QuestReward reward = new QuestReward { 
                        Droppables = guiNotificationInteractionComplete.Droppables
                    };
                    // A QuestReward that holds only the droppables produces the text, with a
                    // newline between entries.
                    RewardText.Text = reward.ToGuiString("\n");
                }
                
                
            }    
        }
    }
}
