using Cyrotor.Unity.Gui;

/// <summary>
/// Game-side subclass of the framework notification with no added behaviour.
/// </summary>
public class GuiNotification : Cyrotor.Unity.Gui.GuiNotification
{
	public GuiNotification() : base()
	{
	}
}
