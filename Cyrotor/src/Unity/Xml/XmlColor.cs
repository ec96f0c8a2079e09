using System.Xml.Serialization;
using UnityEngine;

namespace Cyrotor.Unity.Xml
{
    /// <summary>
    /// A colour read from the Red, Green, Blue and Alpha attributes (0 to 255) of an XML element; opaque unless
    /// Alpha says otherwise.
    /// </summary>
    public class XmlColor
    {
        public XmlColor()
        {
            this.Alpha = 255;
        }

        [XmlAttribute("Red")]
        public int Red { get; set; }

        [XmlAttribute("Green")]
        public int Green { get; set; }

        [XmlAttribute("Blue")]
        public int Blue { get; set; }

        [XmlAttribute("Alpha")]
        public int Alpha { get; set; }

        public static implicit operator Color(XmlColor color)
        {
            return new Color(color.Red / 255f, color.Green / 255f, color.Blue / 255f, color.Alpha / 255f);
        }
    }
}
