/*
 * Looks a GUI element up by name in the GuiElement database, then loads one of its icons, picked
 * by size key, as a texture through the toolkit; each method returns false, with a null out value,
 * when any step finds nothing.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// Looks GUI elements up in the GuiElement database and loads their icons through the toolkit.
    /// </summary>
    public class GuiPanelHelper : IGuiPanelHelper
    {
        public bool TryGetGuiElement(StaticString name, out GuiElement guiElement)
        {
            guiElement = null;
            IDatabase<GuiElement> database = Databases.GetDatabase<GuiElement>(false);
            // An empty name, or no database to read, answers false before any lookup.
            return !StaticString.IsNullOrEmpty(name) && database != null && database.TryGetValue(name, out guiElement);
        }

        public bool TryGetTextureFromIcon(GuiElement guiElement, StaticString size, out Texture2D texture)
        {
            texture = null;
            string path;
            // A size with no icon, or an empty path, leaves the texture null, so the method
            // returns false.
            if (guiElement != null && guiElement.Icons.TryGetValue(size, out path) && !string.IsNullOrEmpty(path))
            {
                texture = AgeManager.Instance.FindDynamicTexture(path, false);
            }

            return texture != null;
        }
    }
}
