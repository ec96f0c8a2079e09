using System.Xml.Serialization;

/// <summary>
/// A part of a PathfindingRule that applies to the movement capacities it names: its own cost and stopability.
/// </summary>
public class PathfindingRuleOverride
{
	[XmlAttribute("Cost")]
	public float Cost { get; set; }

	[XmlAttribute("IsTileUnstopable")]
	public bool IsTileUnstopable { get; set; }

	[XmlAttribute("MovementCapacities")]
	public PathfindingMovementCapacity MovementCapacities { get; set; }
}
