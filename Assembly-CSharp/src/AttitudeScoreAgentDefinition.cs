/*
 * Holds the XML definition of an attitude score agent. Repeated AttitudeModifierName and
 * AttitudeModifierCategory elements are read as strings and converted to StaticString arrays,
 * which the agent sums over at runtime. The string-array properties exist only for the serializer,
 * while the StaticString properties are excluded from XML.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.AI.Amas;

[XmlRoot("AttitudeScoreAgent"), XmlType("AttitudeScoreAgent")]
public class AttitudeScoreAgentDefinition : AgentDefinition
{
    public AttitudeScoreAgentDefinition()
    {
        // This string names the AttitudeScoreAgent class in Assembly-CSharp, so renaming that
        // class means changing this string too.
        this.AssemblyQualifiedName = "AttitudeScoreAgent, Assembly-CSharp";
    }

    [XmlIgnore]
    public StaticString[] AttitudeModifierCategories { get; private set; }

    [XmlIgnore]
    public StaticString[] AttitudeModifierNames { get; private set; }

    #region XmlSerializer

    [XmlElement("AttitudeModifierCategory")]
    public string[] XmlSerializableAttitudeModifierCategories
    {
        get
        {
            if (this.AttitudeModifierCategories == null)
                return null;
            // Converts back to plain strings so the serializer can write one element per entry.
            return Array.ConvertAll<StaticString, string>(this.AttitudeModifierCategories, ((StaticString element) => { return element.ToString(); }));
        }
        private set
        {
            // A missing list stays null rather than empty; the agent checks for null and then adds
            // nothing for that list.
            if (value == null)
                this.AttitudeModifierCategories = null;
            else
                this.AttitudeModifierCategories = Array.ConvertAll<string, StaticString>(value, ((string element) => { return new StaticString(element); }));
        }
    }

    [XmlElement("AttitudeModifierName")]
    public string[] XmlSerializableAttitudeModifierNames
    {
        get
        {
            if (this.AttitudeModifierNames == null)
                return null;
            // Mirrors the category getter: StaticString values become strings, one element per
            // name.
            return Array.ConvertAll<StaticString, string>(this.AttitudeModifierNames, ((StaticString element) => { return element.ToString(); }));
        }
        private set
        {
            // Null is kept as null here too, and the agent skips name scoring when the list is
            // null.
            if (value == null)
                this.AttitudeModifierNames = null;
            else
                this.AttitudeModifierNames = Array.ConvertAll<string, StaticString>(value, ((string element) => { return new StaticString(element); }));
        }
    }

    #endregion
}
