using System.Collections.Generic;

namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// The icons of a GUI element: the texture path of each size, in the order read.
    /// </summary>
    public class GuiElementIcons : Dictionary<string, string>
    {
        public static readonly string DefaultSize = "Default";

        private string first;

        /// <summary>
        /// The path of the icon of size Default; for an element without one, its first icon; none without icons.
        /// </summary>
        public string Default
        {
            get
            {
                string path;
                return this.TryGetValue(GuiElementIcons.DefaultSize, out path) ? path : this.first;
            }
        }

        public void Add(GuiElementIcon icon)
        {
            if (this.Count == 0)
            {
                this.first = icon.Path;
            }

            this[icon.Size] = icon.Path;
        }
    }
}
