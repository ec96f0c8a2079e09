/*
 * Game-side stackable notification base that adds nothing to the framework's
 * GuiNotificationStackable.
 */
using Cyrotor.Unity.Gui;

public class GuiStackableNotification : GuiNotificationStackable
{
	public GuiStackableNotification()
		: base()
	{
	}
}
