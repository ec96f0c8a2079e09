using System;

namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// The GUI service: holds the one panel of each panel type that the GUI scene loads, and shows or
    /// hides them by type.
    /// </summary>
    public interface IGuiService
    {
        event EventHandler GuiSceneStateChange;

        IGuiPanelHelper GuiPanelHelper { get; }

        bool IsGuiSceneLoaded { get; }

        T GetGuiPanel<T>() where T : GuiPanel;

        GuiPanel GetGuiPanel(Type type);

        void Show(Type type, params object[] parameters);

        void Hide(Type type);

        /// <summary>
        /// Hands a cancel request (Escape, right click) to the current modal panel, else to the current screen.
        /// </summary>
        bool HandleCancelRequest();
    }
}
