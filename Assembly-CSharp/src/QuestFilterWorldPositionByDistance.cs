/*
 * Keeps world positions whose distance from a reference position, as measured by the positioning
 * service, lies within optional bounds.
 */
using System.Xml.Serialization;

public class QuestFilterWorldPositionByDistance
{
	[XmlAttribute("DistanceMin")]
	public int DistanceMin
	{
		get;
		set;
	}

	[XmlAttribute("DistanceMax")]
	public int DistanceMax
	{
		get;
		set;
	}

	[XmlAttribute("PositionToCompareVarName")]
	public string PositionToCompareVarName
	{
		get;
		set;
	}

	public QuestFilterWorldPositionByDistance()
	{
		// Minus one disables a bound; both start disabled, so Check then accepts any valid
		// position.
		this.DistanceMin = -1;
		this.DistanceMax = -1;
		this.PositionToCompareVarName = string.Empty;
	}

	public bool Check(WorldPosition worldPosition, WorldPosition referencePosition, IWorldPositionningService worldPositionningService)
	{
		if (!worldPosition.IsValid)
		{
			return false;
		}
		bool isInRange = true;
		// Example: min 2 and max 5 accept distances 2 through 5 inclusive.
		if (this.DistanceMin >= 0)
		{
			isInRange &= (worldPositionningService.GetDistance(worldPosition, referencePosition) >= this.DistanceMin);
		}
		if (this.DistanceMax >= 0)
		{
			isInRange &= (worldPositionningService.GetDistance(worldPosition, referencePosition) <= this.DistanceMax);
		}
		return isInRange;
	}
}
