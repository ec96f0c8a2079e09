namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// The GUI service, as far as the simulation effect parser reads it (the GUI part gives the rest).
    /// </summary>
    public interface IGuiService
    {
        IGuiPanelHelper GuiPanelHelper { get; }
    }
}
