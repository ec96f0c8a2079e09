/*
 * A quest notification that opens NotificationPanelQuest and pops up automatically according to
 * the notification settings service. Its description fills the base format with the localized
 * title of the quest's GUI element.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationQuest : GuiNotification
{
	public GuiNotificationQuest()
	{
		this.GuiNotificationPanelType = typeof(NotificationPanelQuest);
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationQuest;
	}

	public Quest Quest { get; protected set; }

	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		GuiElement guiElement;
		if (guiService.GuiPanelHelper.TryGetGuiElement(this.Quest.QuestDefinition.Name, out guiElement))
		{
			return string.Format(base.FormatDescription(baseFormat, guiService), AgeLocalizer.Instance.LocalizeString(guiElement.Title));
		}
		// Gives an empty description when the quest definition has no GUI element.
		return string.Empty;
	}
}
