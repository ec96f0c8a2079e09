/*
 * Data-table entry that names a set of reinforcement positions and keeps them ordered by priority.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class ReinforcementTemplate : IDatatableElement
{
    [XmlElement(ElementName = "TemplatePosition", Type = typeof(BattleTemplatePosition))]
    public BattleTemplatePosition[] BattleTemplatePositions
    {
        get
        {
            return this.battleTemplatePositions;
        }
        set
        {
            this.battleTemplatePositions = value;
            if (this.battleTemplatePositions != null)
            {
                // Sorts in place, ascending by Priority, on every assignment, including when
                // XmlSerializer sets the array, so readers always see the lowest priority first.
                // Array.Sort is not stable, so positions with equal priority may come out in any
                // order.
                Array.Sort<BattleTemplatePosition>(this.battleTemplatePositions, (BattleTemplatePosition left, BattleTemplatePosition right) => left.Priority.CompareTo(right.Priority));
            }
        }
    }

    [XmlIgnore]
    public StaticString Name { get; set; }

    [XmlAttribute(AttributeName = "Name")]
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

    /// <summary>
    /// Holds the same array instance that was assigned, so a caller that keeps its own reference
    /// also sees it reordered.
    /// </summary>
    private BattleTemplatePosition[] battleTemplatePositions;
}
