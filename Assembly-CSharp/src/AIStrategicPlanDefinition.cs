/*
 * Strategic-plan definition read by XmlSerializer. It has a Name attribute, and its repeated
 * AgentModifiers, ParameterModifiers and Scorings elements are each collected into an array of
 * group definitions.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class AIStrategicPlanDefinition : IDatatableElement
{
    public AIStrategicPlanDefinition()
    {
    }

    [XmlIgnore]
    public StaticString Name { get; private set; }

    /// <summary>
    /// Name has a private setter and is ignored by the serializer, so it can only be filled through
    /// this string property, which converts in both directions.
    /// </summary>
    [XmlAttribute("Name")]
    public string XmlSerializableName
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

    [XmlElement(Type = typeof(AgentModifierGroupDefinition), ElementName = "AgentModifiers")]
    public AgentModifierGroupDefinition[] AgentModifierGroups { get; set; }

    [XmlElement(Type = typeof(ParameterModifierGroupDefinition), ElementName = "ParameterModifiers")]
    public ParameterModifierGroupDefinition[] ParameterModifierGroups { get; set; }

    [XmlElement(Type = typeof(ScoringGroupDefinition), ElementName = "Scorings")]
    public ScoringGroupDefinition[] ScoringGroups { get; set; }
}
