/*
 * XML-serializable deployment slot: a priority, plus a relative row and column that read and write
 * straight through to one WorldPosition field, exposed unserialized as RelativeWorldPosition.
 */
using System.Xml.Serialization;

public class DeploymentTemplatePosition
{
	private WorldPosition worldPosition = default(WorldPosition);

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

	[XmlIgnore]
	public WorldPosition RelativeWorldPosition
	{
		get
		{
			return this.worldPosition;
		}
	}
}
