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
    }
}
