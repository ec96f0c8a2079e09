using System.Xml.Serialization;

namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// One icon of a GUI element: the texture path of a size.
    /// </summary>
    public class GuiElementIcon
    {
        [XmlAttribute]
        public string Size { get; set; }

        [XmlAttribute]
        public string Path { get; set; }
    }
}
