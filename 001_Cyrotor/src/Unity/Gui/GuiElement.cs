using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// How the GUI shows a named thing; a row of the GuiElement database.
    /// </summary>
    public class GuiElement : IDatatableElement
    {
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
        /// Gets or sets the icons' texture paths by size (GuiPanel.IconSize names).
        /// </summary>
        [XmlElement("Icons")]
        public GuiElementIcons Icons { get; set; }
    }
}
