using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// How the GUI shows a named thing; a row of the GuiElement database.
    /// </summary>
    public class GuiElement : IDatatableElement
    {
        private GuiElementIcons icons;

        [XmlIgnore]
        public StaticString Name { get; private set; }

        [XmlAttribute("Name")]
        public string XmlSerializableName
        {
            get { return this.Name; }
            set { this.Name = value; }
        }

        /// <summary>
        /// Gets or sets the localization key of the shown name.
        /// </summary>
        [XmlElement("Title")]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the localization key of the shown description.
        /// </summary>
        [XmlElement("Description")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the icons as read: one texture path a size.
        /// </summary>
        [XmlElement("Icon")]
        public GuiElementIcon[] XmlSerializableIcons { get; set; }

        /// <summary>
        /// Gets the texture path of each icon size (Large, Small...).
        /// </summary>
        [XmlIgnore]
        public GuiElementIcons Icons
        {
            get
            {
                if (this.icons == null)
                {
                    this.icons = new GuiElementIcons();
                    foreach (GuiElementIcon icon in this.XmlSerializableIcons ?? new GuiElementIcon[0])
                    {
                        this.icons.Add(icon);
                    }
                }

                return this.icons;
            }
        }
    }
}
