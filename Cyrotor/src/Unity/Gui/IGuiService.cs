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

        /// <summary>
        /// The symbol shown after values of that name (its extended GUI element's SymbolString), else empty.
        /// </summary>
        string FormatSymbol(StaticString name);

        /// <summary>
        /// Sets the symbol of that name when it has one; a missing one is logged unless silent.
        /// </summary>
        bool TryFormatSymbol(StaticString name, ref string symbol, bool silent = false);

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
