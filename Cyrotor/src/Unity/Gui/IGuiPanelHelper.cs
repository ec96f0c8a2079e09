using UnityEngine;

namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// Finds the GUI elements (titles, icons, tooltip settings) of the things the GUI shows, by name.
    /// </summary>
    public interface IGuiPanelHelper
    {
        bool TryGetGuiElement(StaticString name, out GuiElement guiElement);

        bool TryGetTextureFromIcon(GuiElement guiElement, StaticString size, out Texture2D texture);
    }
}
