/*
 * Holds one data-table rule that gives a movement cost and says whether an army may stop on a
 * tile, with optional overrides keyed by movement capacity flags. An override applies when every
 * flag in its MovementCapacities is also set in the requested capacity. When no override applies,
 * or there are none, the default values are used.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Xml.Serialization;

public class PathfindingRule : IDatatableElement
{
	public PathfindingRule()
	{
	}

	[XmlElement(Type = typeof(PathfindingRuleOverride), ElementName = "RuleOverride")]
	public PathfindingRuleOverride[] RuleOverrides { get; private set; }

	[XmlIgnore]
	public StaticString Name { get; private set; }

	[XmlAttribute("DefaultCost")]
	public float DefaultCost { get; private set; }

	[XmlAttribute("IsTileUnstopable")]
	public bool IsTileUnstopable { get; private set; }

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return this.Name.ToString();
		}
		private set
		{
			this.Name = new StaticString(value);
		}
	}

	public bool IsStopable(PathfindingMovementCapacity movementCapacity)
	{
		if (this.RuleOverrides == null)
		{
			return !this.IsTileUnstopable;
		}
		bool isStopable = true;
		bool anyOverrideMatched = false;
		for (int i = 0; i < this.RuleOverrides.Length; i++)
		{
			PathfindingRuleOverride pathfindingRuleOverride = this.RuleOverrides[i];
			// Example: an override mask of 0b011 matches a capacity of 0b111 but not 0b001; a mask
			// of zero matches every capacity.
			if ((pathfindingRuleOverride.MovementCapacities & movementCapacity) == pathfindingRuleOverride.MovementCapacities)
			{
				// A single matching unstoppable override makes the tile unstoppable, whatever the
				// other overrides say.
				isStopable &= !pathfindingRuleOverride.IsTileUnstopable;
				anyOverrideMatched = true;
			}
		}
		if (!anyOverrideMatched)
		{
			return !this.IsTileUnstopable;
		}
		return isStopable;
	}

	public float GetCost(PathfindingMovementCapacity movementCapacity)
	{
		if (this.RuleOverrides == null)
		{
			return this.DefaultCost;
		}
		float cheapestCost = float.PositiveInfinity;
		bool anyOverrideMatched = false;
		for (int i = 0; i < this.RuleOverrides.Length; i++)
		{
			PathfindingRuleOverride pathfindingRuleOverride = this.RuleOverrides[i];
			if ((pathfindingRuleOverride.MovementCapacities & movementCapacity) == pathfindingRuleOverride.MovementCapacities)
			{
				// Matching overrides yield the cheapest cost: if costs 3 and 1 both match, the
				// result is 1.
				cheapestCost = Math.Min(cheapestCost, pathfindingRuleOverride.Cost);
				anyOverrideMatched = true;
			}
		}
		if (!anyOverrideMatched)
		{
			return this.DefaultCost;
		}
		return cheapestCost;
	}
}
