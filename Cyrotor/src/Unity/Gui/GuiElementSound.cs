using System.Xml.Serialization;

namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// One sound of an extended GUI element: the sound played for a key.
    /// </summary>
    public class GuiElementSound
    {
        [XmlAttribute]
        public string Key { get; set; }

        [XmlAttribute]
        public string Path { get; set; }
    }
}
