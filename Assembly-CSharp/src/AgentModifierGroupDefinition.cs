/*
 * Agent-modifier group read from XML. The Name attribute fills the StaticString Name through
 * XmlSerializationName, and each AgentModifier element becomes one array entry.
 */
using System.Xml.Serialization;
using Cyrotor;

public class AgentModifierGroupDefinition
{
    public AgentModifierGroupDefinition()
    {
    }

    [XmlIgnore]
    public StaticString Name { get; set; }

    [XmlElement(Type = typeof(AgentModifier), ElementName = "AgentModifier")]
    public AgentModifier[] AgentModifiers { get; set; }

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
