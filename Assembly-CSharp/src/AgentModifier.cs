/*
 * Loaded from XML, it pairs one curve reference with the agent paths whose agents should load that
 * curve.
 */
using System.Xml.Serialization;

using Cyrotor.Unity.AI.Amas;

public class AgentModifier
{
    public AgentModifier()
    {
    }

    [XmlAttribute("CurveReference")]
    public string CurveReference { get; set; }

    [XmlElement("AmasPath")]
    public AgentGroupPathDefinition[] AgentGroupPathDefinition { get; set; }
}
