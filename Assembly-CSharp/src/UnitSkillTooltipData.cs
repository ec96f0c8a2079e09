/*
 * Wraps a skill and a hero for the tooltip system, exposing the skill's category, class, level
 * count and per-level abilities and descriptors, with the hero as simulation context. DefaultClass
 * and LevelCount return empty or zero when there is no skill, while the other members read the
 * skill directly.
 */
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Simulation;

public class UnitSkillTooltipData : ICategoryProvider, ILevelDescriptorEffectProvider, ISimulationContextProvider
{
	private UnitSkill unitSkill;

	private Unit hero;

	public StaticString Category
	{
		get
		{
			return this.unitSkill.Category;
		}
	}

	public StaticString DefaultClass
	{
		get
		{
			if (this.unitSkill == null)
			{
				return StaticString.Empty;
			}
			return this.unitSkill.DefaultClass;
		}
	}

	public int LevelCount
	{
		get
		{
			if (this.unitSkill == null)
			{
				return 0;
			}
			return this.unitSkill.LevelCount;
		}
	}

	public SimulationObject SimulationContext
	{
		get
		{
			return this.hero;
		}
	}

	public StaticString SubCategory
	{
		get
		{
			return this.unitSkill.SubCategory;
		}
	}

	public UnitSkillTooltipData(UnitSkill unitSkill, Unit hero)
	{
		this.unitSkill = unitSkill;
		this.hero = hero;
	}

	public IEnumerable<UnitAbilityReference> GetAbilitiesForLevel(int levelIndex)
	{
		// Being an iterator, it does not query the skill until the caller enumerates the result.
		foreach (UnitAbilityReference ability in this.unitSkill.GetAbilitiesForLevel(levelIndex))
		{
			yield return ability;
		}
	}

	public IEnumerable<SimulationDescriptor> GetDescriptorsForLevel(int levelIndex)
	{
		foreach (SimulationDescriptor simulationDescriptor in this.unitSkill.GetDescriptorsForLevel(levelIndex))
		{
			yield return simulationDescriptor;
		}
	}

	public IEnumerable<ParentSimulationDescriptorReference> GetParentDescriptorsForLevel(int levelIndex)
	{
		foreach (ParentSimulationDescriptorReference parentDescriptor in this.unitSkill.GetParentDescriptorsForLevel(levelIndex))
		{
			yield return parentDescriptor;
		}
	}
}
