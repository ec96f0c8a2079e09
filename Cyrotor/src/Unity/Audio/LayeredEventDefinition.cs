using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Audio
{
    /// <summary>
    /// A layered sound event (a row of the audio manager's database): the sound event it plays and the starting
    /// values of its layers, the parameters that the game then drives (Volume, Menu, Fight, Elevation...).
    /// </summary>
    [XmlRoot("LayeredEvent")]
    [XmlType("LayeredEvent")]
    public class LayeredEventDefinition : IDatatableElement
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
        /// The sound event's path; the row's name when none is given.
        /// </summary>
        [XmlAttribute("EventName")]
        public string EventName { get; set; }

        [XmlElement("Layer")]
        public Layer[] Layers { get; set; }

        /// <summary>
        /// A layer and its value when the event starts.
        /// </summary>
        public class Layer
        {
            [XmlAttribute("Name")]
            public string Name { get; set; }

            [XmlAttribute("Value")]
            public float Value { get; set; }
        }
    }
}
