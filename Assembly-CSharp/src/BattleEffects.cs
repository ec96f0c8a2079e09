/*
 * Groups battle effects, their prerequisites, a probability and a target filter, all read from
 * XML, where the element name picks the concrete effect or prerequisite type. FilterTargets
 * narrows a set of battle targets to living units that match the filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.Simulation.Advanced;

public class BattleEffects
{
	public BattleEffects()
	{
		// Probability starts at 1, so an effect whose XML has no Probability attribute keeps the
		// value 1.
		this.Probability = 1f;
	}

	[XmlElement(typeof(BattleEffect_UnitBehavior), ElementName = "BattleEffect_UnitBehavior")]
	[XmlElement(typeof(BattleEffect_Teleport), ElementName = "BattleEffect_Teleport")]
	[XmlElement(typeof(BattleEffect_BattleActionGround), ElementName = "BattleEffect_BattleActionGround")]
	[XmlElement(typeof(BattleEffect_UnitSimulation), ElementName = "BattleEffect_UnitSimulation")]
	[XmlElement(typeof(BattleEffect_ChangeSealedPropertyValue), ElementName = "BattleEffect_ChangeSealedPropertyValue")]
	[XmlElement(typeof(BattleEffect_BattleActionUnit), ElementName = "BattleEffect_BattleActionUnit")]
	[XmlElement(typeof(BattleEffect_ChangeBattlePeriodDurationValue), ElementName = "BattleEffect_ChangeBattlePeriodDurationValue")]
	public BattleEffect[] BattleEffectList { get; set; }

	[XmlElement(typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	[XmlElement(typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	public Prerequisite[] Prerequisites { get; set; }

	[XmlAttribute]
	public float Probability { get; set; }

	[XmlAttribute]
	public TargetFlags TargetsFilter { get; set; }

	[Flags]
	public enum TargetFlags
	{
		/// <summary>
		/// All is zero, so as a filter it lets every living unit through, because any flags ANDed
		/// with zero give zero.
		/// </summary>
		All = 0,

		SameGroup = 1,
		EnemyGroup = 2,

		SameClass = 4,

		Target = 8,
		Initiator = 16,

		Dead = 32,
		Alive = 64,
	}

	public static BattleSimulationTarget[] FilterTargets(IEnumerable<BattleSimulationTarget> availableTargets, TargetFlags targetsFilter, BattleSimulationUnit referenceUnit, BattleSimulationTarget[] currentTargets)
	{
		if (availableTargets == null)
		{
			throw new ArgumentNullException("availableTargets");
		}

		// A target passes only if it has a unit, that unit is not dead, and the unit's flags
		// contain every bit of the filter. For example, with a filter of SameGroup | Alive (65)
		// and unit flags of 69, 69 & 65 is 65, so the target passes.
		var filteredTargets = availableTargets.Where((match) => match.Unit != null && !match.Unit.IsDead && (match.Unit.GetUnitFlags(referenceUnit, currentTargets) & targetsFilter) == targetsFilter);
		return filteredTargets.ToArray();
	}
}
