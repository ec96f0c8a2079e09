using Cyrotor.Unity.Gui;

/// <summary>
/// Game-side subclass of the framework notification.
/// </summary>
public class GuiNotification : Cyrotor.Unity.Gui.GuiNotification
{
	public GuiNotification() : base()
	{
	}

	protected IGuiNotificationService GuiNotificationService
	{
		get { return Cyrotor.Unity.Framework.Services.GetService<IGuiNotificationService>(); }
	}

	/// <summary>
	/// The description of the game's notifications, formatted with the game GUI service; by default the framework's.
	/// </summary>
	public virtual string FormatDescription(string baseFormat, IGuiService guiService)
	{
		return base.FormatDescription(baseFormat, guiService);
	}
}
