#region Header
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
#endregion

/// <summary>
/// A unit: a simulation object made from its unit design (the design's descriptors and those of its body), with a rank,
/// skill levels (heroes), health and experience held as properties, in at most one garrison.
/// </summary>
public class Unit : SimulationObjectWrapper, IGameEntity, IUnitAbilityController, IUnitRankController, IGuiEntity, IPathfindingContextProvider
{
	public static readonly string ReadOnlyCategory = "Unit";

	public Unit(GameEntityGUID guid) : base((StaticString)("Unit#" + guid))
	{
		this.guid = guid;
	}

	protected Unit()
	{
	}

	public event EventHandler UnitRetrofited;

	public event EventHandler<UnitSkillChangeEventArgs> UnitSkillChange;

	public GameEntityGUID GUID
	{
		get
		{
			return this.guid;
		}
	}

	public Garrison Garrison { get; set; }

	/// <summary>
	/// A unit is pathed alone on an encounter's battlefield and for its pawns' routing (the army paths on the world
	/// map), so the context carries its movement capacities and battle movement; it is reused and refreshed on every read.
	/// </summary>
	public PathfindingContext Context
	{
		get
		{
			if (this.pathfindingContext == null)
			{
				this.pathfindingContext = new PathfindingContext(this.guid, (this.Garrison != null) ? this.Garrison.Empire : null, this, base.GetPropertyValue(SimulationProperties.BattleMovement), base.GetPropertyValue(SimulationProperties.BattleMaximumMovement));
			}
			else
			{
				this.pathfindingContext.RefreshMovementCapacity(this);
			}
			this.pathfindingContext.RefreshMovementPoint(base.GetPropertyValue(SimulationProperties.BattleMovement), base.GetPropertyValue(SimulationProperties.BattleMaximumMovement));
			this.pathfindingContext.Goal = WorldPosition.Invalid;
			return this.pathfindingContext;
		}
	}

	/// <summary>
	/// Setting the design swaps the descriptors of the former design for those of the new one.
	/// </summary>
	public UnitDesign UnitDesign
	{
		get
		{
			return this.unitDesign;
		}
		set
		{
			if (this.unitDesign == value)
			{
				return;
			}
			foreach (SimulationDescriptor descriptor in this.designDescriptors)
			{
				base.RemoveDescriptor(descriptor, true);
			}
			this.designDescriptors.Clear();
			this.unitDesign = value;
			if (value != null)
			{
				this.AddDesignDescriptors(value.Descriptors);
				if (value.UnitBodyDefinition != null)
				{
					this.AddDesignDescriptors(value.UnitBodyDefinition.Descriptors);
				}
			}
			base.Refresh(false);
		}
	}

	/// <summary>
	/// The GUI element of the unit's body (its icons and title), none without a design or a GUI.
	/// </summary>
	public GuiElement Gui
	{
		get
		{
			IGuiService guiService = Services.GetService<IGuiService>();
			GuiElement guiElement;
			if (this.unitDesign != null && guiService != null && guiService.GuiPanelHelper.TryGetGuiElement(this.unitDesign.UnitBodyDefinitionReference, out guiElement))
			{
				return guiElement;
			}
			return null;
		}
	}

	public UnitRank CurrentUnitRank
	{
		get
		{
			if (this.unitDesign == null || this.unitDesign.UnitRankReference == null)
			{
				return null;
			}
			IDatabase<UnitRank> database = Databases.GetDatabase<UnitRank>(false);
			UnitRank unitRank;
			return (database != null && database.TryGetValue(this.unitDesign.UnitRankReference, out unitRank)) ? unitRank : null;
		}
	}

	public int Level
	{
		get
		{
			return (int)base.GetPropertyValue(SimulationProperties.Level);
		}
	}

	public bool IsWounded()
	{
		return base.GetPropertyValue(SimulationProperties.Health) < base.GetPropertyValue(SimulationProperties.MaximumHealth);
	}

	/// <summary>
	/// Adds experience (times the gain modifier); each time the experience reaches the next level's threshold the
	/// level goes up. A rise raises EventHeroLevelUp once for a hero, EventUnitLevelUp once for another unit.
	/// </summary>
	public void GainXp(float experience)
	{
		float modifier = base.GetPropertyValue(SimulationProperties.UnitExperienceGainModifier);
		float gain = experience * ((modifier > 0f) ? modifier : 1f);
		base.SetPropertyBaseValue(SimulationProperties.UnitExperience, base.GetPropertyBaseValue(SimulationProperties.UnitExperience) + gain);
		base.SetPropertyBaseValue(SimulationProperties.UnitAccumulatedExperience, base.GetPropertyBaseValue(SimulationProperties.UnitAccumulatedExperience) + gain);
		base.Refresh(false);
		float level = base.GetPropertyBaseValue(SimulationProperties.Level);
		float next = base.GetPropertyValue(SimulationProperties.UnitNextLevelExperience);
		while (next > 0f && base.GetPropertyBaseValue(SimulationProperties.UnitExperience) >= next)
		{
			base.SetPropertyBaseValue(SimulationProperties.UnitExperience, base.GetPropertyBaseValue(SimulationProperties.UnitExperience) - next);
			base.SetPropertyBaseValue(SimulationProperties.Level, base.GetPropertyBaseValue(SimulationProperties.Level) + 1f);
			base.Refresh(false);
			next = base.GetPropertyValue(SimulationProperties.UnitNextLevelExperience);
		}

		if (base.GetPropertyBaseValue(SimulationProperties.Level) > level)
		{
			Services.GetService<Cyrotor.Unity.Event.IEventService>().Notify((this.UnitDesign is UnitProfile profile && profile.IsHero) ? new EventHeroLevelUp(this.Garrison.Empire, this) : new EventUnitLevelUp(this.Garrison.Empire, this));
		}
	}

	public float GetModifiableValue(StaticString propertyName)
	{
		return base.GetPropertyValue(propertyName);
	}

	public bool CheckUnitAbility(StaticString unitAbilityName, int level = -1)
	{
		UnitAbilityReference[] abilities = this.GetAbilities();
		for (int index = 0; index < abilities.Length; index++)
		{
			if (abilities[index].Name == unitAbilityName && (level < 0 || abilities[index].Level >= level))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The design's abilities, then those of the unlocked skill levels.
	/// </summary>
	public UnitAbilityReference[] GetAbilities()
	{
		List<UnitAbilityReference> abilities = new List<UnitAbilityReference>();
		if (this.unitDesign != null)
		{
			abilities.AddRange(this.unitDesign.GetAbilities());
		}
		IDatabase<UnitSkill> database = Databases.GetDatabase<UnitSkill>(false);
		foreach (KeyValuePair<StaticString, int> skill in this.skillLevels)
		{
			UnitSkill unitSkill;
			if (database != null && database.TryGetValue(skill.Key, out unitSkill))
			{
				for (int level = 0; level <= skill.Value; level++)
				{
					abilities.AddRange(unitSkill.GetAbilitiesForLevel(level));
				}
			}
		}
		return abilities.ToArray();
	}

	/// <summary>
	/// The unlocked level of a skill, -1 while it is locked.
	/// </summary>
	public int GetSkillLevel(StaticString unitSkillName)
	{
		int level;
		return this.skillLevels.TryGetValue(unitSkillName, out level) ? level : -1;
	}

	public bool IsSkillUnlocked(StaticString unitSkillName)
	{
		return this.skillLevels.ContainsKey(unitSkillName);
	}

	/// <summary>
	/// Unlocks a skill up to the given level: the descriptors of each newly reached level are added.
	/// </summary>
	public void UnlockSkill(UnitSkill unitSkill, int level)
	{
		int current = this.GetSkillLevel(unitSkill.Name);
		for (int index = current + 1; index <= level; index++)
		{
			foreach (SimulationDescriptor descriptor in unitSkill.GetDescriptorsForLevel(index))
			{
				base.AddDescriptor(descriptor, true);
			}
		}
		this.skillLevels[unitSkill.Name] = Math.Max(current, level);
		base.Refresh(false);
		if (this.UnitSkillChange != null)
		{
			this.UnitSkillChange(this, new UnitSkillChangeEventArgs(unitSkill.Name, level));
		}
	}

	/// <summary>
	/// Puts the unit on a new revision of its design, keeping its health ratio.
	/// </summary>
	public void Retrofit(UnitDesign unitDesign)
	{
		float maximum = base.GetPropertyValue(SimulationProperties.MaximumHealth);
		float ratio = (maximum > 0f) ? base.GetPropertyValue(SimulationProperties.Health) / maximum : 1f;
		this.UnitDesign = unitDesign;
		base.SetPropertyBaseValue(SimulationProperties.Health, ratio * base.GetPropertyValue(SimulationProperties.MaximumHealth));
		base.Refresh(false);
		if (this.UnitRetrofited != null)
		{
			this.UnitRetrofited(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Reads the skill levels without unlocking them again: the simulation object, read before them, holds their descriptors.
	/// </summary>
	public override void ReadXml(XmlReader reader)
	{
		this.guid = reader.GetAttribute<ulong>("GUID");
		base.ReadXml(reader);
		int count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("SkillLevels");
		for (int index = 0; index < count; index++)
		{
			this.skillLevels[reader.GetAttribute<StaticString>("Name")] = reader.GetAttribute<int>("Level");
			reader.ReadStartElement("SkillLevel");
		}
		reader.ReadEndElement("SkillLevels");
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("GUID", this.guid);
		writer.WriteAttributeString("UnitDesign", (this.unitDesign != null) ? this.unitDesign.Name.ToString() : null);
		writer.WriteAttributeString("UnitDesignRevision", (this.unitDesign != null) ? (uint?)this.unitDesign.ModelRevision : null);
		base.WriteXml(writer);
		writer.WriteStartElement("SkillLevels");
		writer.WriteAttributeString("Count", this.skillLevels.Count);
		foreach (KeyValuePair<StaticString, int> skill in this.skillLevels)
		{
			writer.WriteStartElement("SkillLevel");
			writer.WriteAttributeString<string>("Name", skill.Key);
			writer.WriteAttributeString("Level", skill.Value);
			writer.WriteEndElement();
		}
		writer.WriteEndElement();
	}

	private void AddDesignDescriptors(IEnumerable<SimulationDescriptor> descriptors)
	{
		if (descriptors == null)
		{
			return;
		}
		foreach (SimulationDescriptor descriptor in descriptors)
		{
			if (descriptor != null && !this.designDescriptors.Contains(descriptor))
			{
				base.AddDescriptor(descriptor, true);
				this.designDescriptors.Add(descriptor);
			}
		}
	}

	private readonly List<SimulationDescriptor> designDescriptors = new List<SimulationDescriptor>();

	private readonly Dictionary<StaticString, int> skillLevels = new Dictionary<StaticString, int>();

	private GameEntityGUID guid;

	private PathfindingContext pathfindingContext;

	private UnitDesign unitDesign;
}
