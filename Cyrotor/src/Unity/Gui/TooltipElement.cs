using System.Xml.Serialization;

namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// How tooltips show a property: not at all (Ignore), or as a percentage (Percent).
    /// </summary>
    public class TooltipElement
    {
        [XmlAttribute]
        public bool Ignore { get; set; }

        [XmlAttribute]
        public bool Percent { get; set; }
    }
}
