using Cyrotor.Unity.Gui;

/// <summary>
/// The screen shown while a game launches: the client and session states show it before the launch and hide
/// it when the first turn begins; its modifiers (fade in and out) play as it shows and hides.
/// </summary>
public class LoadingScreen : GuiPanel
{
}
