using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Xml;

/// <summary>
/// A unit ability: the battle actions it gives at every level and those of each of its levels.
/// </summary>
public class UnitAbility : DatatableElement
{
	public static readonly StaticString ReadonlyColonize = "UnitAbilityColonize";

	public static readonly StaticString UnitAbilityHealableWithDust = "UnitAbilityHealableWithDust";

	public UnitAbility()
	{
		this.AbilityLevels = new UnitAbility.AbilityLevel[0];
	}

	[XmlElement("BattleActionUnitReference")]
	public XmlNamedReference[] BattleActionUnitReferences { get; set; }

	[XmlElement("AbilityLevel")]
	public UnitAbility.AbilityLevel[] AbilityLevels { get; set; }

	/// <summary>
	/// The battle actions that one level of an ability adds.
	/// </summary>
	public class AbilityLevel
	{
		[XmlElement("BattleActionUnitReference")]
		public XmlNamedReference[] BattleActionUnitReferences { get; set; }
	}
}
