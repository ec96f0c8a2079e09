using Cyrotor;
using System.Xml.Serialization;

/// <summary>
/// A rank of unit bodies: the abilities every unit of the rank has, and those it gains from a level on.
/// </summary>
public class UnitRank : DatatableElement
{
	public UnitRank()
	{
		this.LevelPropertyName = SimulationProperties.Level;
	}

	/// <summary>
	/// The unit property that holds the level of a unit of this rank (Level unless the row names another).
	/// </summary>
	[XmlIgnore]
	public StaticString LevelPropertyName { get; private set; }

	[XmlAttribute("LevelProperty")]
	public string XmlSerializableLevelPropertyName
	{
		get { return this.LevelPropertyName; }
		set { this.LevelPropertyName = value; }
	}

	[XmlElement("UnitAbilityReference")]
	public UnitAbilityReference[] UnitAbilities { get; set; }

	[XmlElement("UnitLevelBonus")]
	public UnitRank.UnitLevelBonus[] UnitLevelBonuses { get; set; }

	/// <summary>
	/// The abilities gained at a level.
	/// </summary>
	public class UnitLevelBonus
	{
		public UnitLevelBonus()
		{
			this.UnitAbilityReferences = new UnitAbilityReference[0];
		}

		[XmlAttribute("Level")]
		public int Level { get; set; }

		[XmlElement("UnitAbilityReference")]
		public UnitAbilityReference[] UnitAbilityReferences { get; set; }
	}
}
