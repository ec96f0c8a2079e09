/*
 * One slot in a deployment or reinforcement template: a float priority and a column/row offset
 * that XML reads as two short attributes. Both offsets are stored in a single WorldPosition, which
 * RelativeWorldPosition exposes.
 */
using System.Xml.Serialization;

public class BattleTemplatePosition
{
    /// <summary>
    /// Backing storage for RelativeColumn and RelativeRow; their setters write its Column and Row
    /// directly.
    /// </summary>
    private WorldPosition worldPosition = default(WorldPosition);
    
    /// <summary>
    /// Priority for the deployment.
    /// </summary>
    [XmlAttribute]
    public float Priority { get; set; }

    [XmlAttribute]
    public short RelativeColumn
    {
        get
        {
            return this.worldPosition.Column;
        }
        set
        {
            this.worldPosition.Column = value;
        }
    }

    [XmlAttribute]
    public short RelativeRow
    {
        get
        {
            return this.worldPosition.Row;
        }
        set
        {
            this.worldPosition.Row = value;
        }
    }

    /// <summary>
    /// Gets the relative world position for a unit deployment.
    /// </summary>
    [XmlIgnore]
    public WorldPosition RelativeWorldPosition
    {
        get
        {
            return this.worldPosition;
        }
    }
}
