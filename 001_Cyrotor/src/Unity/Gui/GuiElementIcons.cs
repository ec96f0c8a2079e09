using System.Xml.Serialization;

namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// The icons of a GUI element: one texture path a size, read as &lt;Icon Size="Small"&gt;path&lt;/Icon&gt;.
    /// </summary>
    public class GuiElementIcons
    {
        [XmlElement("Icon")]
        public Icon[] Items { get; set; }

        /// <summary>
        /// Gets the path of the first icon, the one shown where no size is asked for.
        /// </summary>
        [XmlIgnore]
        public string Default
        {
            get { return (this.Items == null || this.Items.Length == 0) ? null : this.Items[0].Path; }
        }

        /// <summary>
        /// Gets the path of the icon of the given size; null when the element has none of that size.
        /// </summary>
        public string this[StaticString size]
        {
            get
            {
                for (int index = 0; this.Items != null && index < this.Items.Length; index++)
                {
                    if (this.Items[index].Size == size)
                    {
                        return this.Items[index].Path;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// One icon: its size name and texture path.
        /// </summary>
        public class Icon
        {
            [XmlAttribute("Size")]
            public string Size { get; set; }

            [XmlText]
            public string Path { get; set; }
        }
    }
}
