using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// A database row named after a resource (or a cost such as Bribe): the rates at which an amount of it converts into
/// other resources, e.g. a unit's production cost into money.
/// </summary>
public class ResourceConverterDefinition : DatatableElement
{
    [XmlElement("ToConverter")]
    public ResourceConverterDefinition.ToConverter[] ToConverters { get; set; }

    /// <summary>
    /// The rate into one resource: an amount times Modifier.
    /// </summary>
    public class ToConverter
    {
        [XmlElement("Modifier")]
        public float? Modifier { get; set; }

        [XmlIgnore]
        public StaticString To { get; set; }

        [XmlAttribute("To")]
        public string XmlSerializableTo
        {
            get
            {
                return this.To;
            }
            set
            {
                this.To = value;
            }
        }
    }
}
