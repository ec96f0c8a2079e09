/*
 * A named list of AI parameter modifiers deserialized from a ParameterModifiers XML element, with
 * its Name attribute mapped onto a StaticString through XmlSerializationName.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.Amas.Simulation;

public class ParameterModifierGroupDefinition
{
    public ParameterModifierGroupDefinition()
    {
    }

    [XmlIgnore]
    public StaticString Name { get; set; }

    /// <summary>
    /// Each AIModifier child element becomes one entry, in document order.
    /// </summary>
    [XmlElement(ElementName = "AIModifier", Type = typeof(AIParameter.AIModifier))]
    public AIParameter.AIModifier[] ParameterModifiers { get; set; }

    [XmlAttribute("Name")]
    public string XmlSerializationName
    {
        get
        {
            return this.Name;
        }
        set
        {
            this.Name = value;
        }
    }
}
