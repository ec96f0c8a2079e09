#region Header
using System.Collections.Generic;
using Cyrotor;
#endregion

/// <summary>
/// The state of a unit at one moment of a battle (its design, owner, rank, abilities and property values), kept for the
/// battle reports.
/// </summary>
public class UnitSnapShot
{
	public GameEntityGUID UnitGUID { get; set; }

	public StaticString UnitDesignDefinitionName { get; set; }

	public uint UnitDesignModel { get; set; }

	public uint UnitDesignModelRevision { get; set; }

	public int EmpireIndex { get; set; }

	public bool IsReinforcement { get; set; }

	public Dictionary<StaticString, float> Properties { get; set; }

	public StaticString RankName { get; set; }

	public int RankLevel { get; set; }

	public UnitAbilityReference[] ValidUnitAbilitiesReferences { get; set; }

	/// <summary>
	/// The value the property had when the snapshot was taken, 0 when it was not taken.
	/// </summary>
	public float GetPropertyValue(StaticString propertyName)
	{
		float value;
		if (this.Properties != null && this.Properties.TryGetValue(propertyName, out value))
		{
			return value;
		}
		return 0f;
	}
}
