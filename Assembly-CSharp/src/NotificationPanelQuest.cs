/*
 * Fills a quest notification's description. After the base show and the header, the quest's
 * definition name is looked up as a GUI element, and that element's description is written with
 * the quest's localization variables substituted. If the notification is not a quest notification,
 * has no quest, or the lookup fails, the label keeps its earlier text.
 */
using System.Collections;
using Cyrotor.Unity.Gui;

/// <summary>
/// Panel for quest notifications: the quest's description, with the quest's localization variables filled in.
/// </summary>
public class NotificationPanelQuest : NotificationPanelBase
{
	public AgeControlScrollView DescriptionSW;

	public AgePrimitiveLabel Description;

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (this.guiNotification != null && this.notificationItem != null)
		{
			this.SetHeader();
			GuiNotificationQuest guiNotificationQuest = this.guiNotification as GuiNotificationQuest;
			GuiElement guiElement;
			if (guiNotificationQuest != null && guiNotificationQuest.Quest != null && base.GuiService.GuiPanelHelper.TryGetGuiElement(guiNotificationQuest.Quest.QuestDefinition.Name, out guiElement))
			{
				this.Description.Text = QuestStepItem.ComputeLocalizedQuestText(guiElement.Description, guiNotificationQuest.Quest.LocalizationVariables);
				this.DescriptionSW.ResetUp();
			}
		}
	}
}
