/*
 * Data-table entry that describes a deployment layout: its template positions, a priority, and a
 * unit-sorting property name. Each StaticString property is ignored by XML and mirrored by a
 * string property that converts on get and set.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class DeploymentTemplate : IDatatableElement
{
    [XmlElement(ElementName = "TemplatePosition", Type = typeof(BattleTemplatePosition))]
    public BattleTemplatePosition[] BattleTemplatePositions { get; set; }

    [XmlIgnore]
    public StaticString Name { get; set; }

    [XmlAttribute]
    public int Priority { get; set; }

    [XmlIgnore]
    public StaticString UnitSortingPropertyName { get; set; }

    /// <summary>
    /// The XML attribute is named "UnitClass", but it fills Name, so data files must use
    /// "UnitClass" to set the template's name.
    /// </summary>
    [XmlAttribute(AttributeName = "UnitClass")]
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

    [XmlAttribute(AttributeName = "UnitSortingPropertyName")]
    public string XmlSerializableUnitSortingPropertyName
    {
        get
        {
            return this.UnitSortingPropertyName;
        }
        set
        {
            this.UnitSortingPropertyName = value;
        }
    }
}
