/*
 * Adds targeting behaviour weights to the target unit on apply and removes them on remove, both
 * with the effect's ApplicationMethod. Each reference is looked up in the
 * BattleTargetingUnitBehaviorWeight database, and references not found are skipped without error.
 * No type filter is needed, unlike the battle action effects, because the lookup already yields
 * the weight type.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

public class BattleEffect_UnitBehavior : BattleEffect
{
	public BattleEffect_UnitBehavior()
	{
	}

	/// <summary>
	/// One XML element per reference; with no elements the array stays null and both methods return
	/// early.
	/// </summary>
	[XmlElement("BattleTargetingUnitBehaviorWeightReference")]
	public XmlNamedReference[] BattleTargetingUnitBehaviorWeightReferences
	{
		get;
		set;
	}

	public override void ApplyEffect(BattleEffectContext battleEffectContext)
	{
		if (battleEffectContext == null)
		{
			throw new ArgumentNullException("battleEffectContext");
		}

		if (battleEffectContext.Target.Unit == null)
		{
			return;
		}

		if (this.BattleTargetingUnitBehaviorWeightReferences == null)
			return;

		IDatabase<BattleTargetingUnitBehaviorWeight> battleTargetingStrategyDatabase = Databases.GetDatabase<BattleTargetingUnitBehaviorWeight>(false);

		for (var index = 0; index < this.BattleTargetingUnitBehaviorWeightReferences .Length; index++) {
			var targetingBehaviorWeightRef = this.BattleTargetingUnitBehaviorWeightReferences [index];
			// The lowercase local holds the reference and the capitalised one receives the entry
			// found in the database.
			BattleTargetingUnitBehaviorWeight TargetingBehaviorWeightRef;
			if (battleTargetingStrategyDatabase.TryGetValue(targetingBehaviorWeightRef, out TargetingBehaviorWeightRef))
			{
				battleEffectContext.Target.Unit.AddBattleTargetingUnitBehaviorWeight(TargetingBehaviorWeightRef, this.ApplicationMethod);
			}
		}
	}

	public override void RemoveEffect(BattleEffectContext battleEffectContext)
	{
		if (battleEffectContext == null)
		{
			throw new ArgumentNullException("battleEffectContext");
		}

		// Base cleanup runs before the checks, so it happens even when the target has no unit.
		base.RemoveEffect(battleEffectContext);

		if (battleEffectContext.Target.Unit == null)
		{
			return;
		}

		if (this.BattleTargetingUnitBehaviorWeightReferences == null)
			return;

		IDatabase<BattleTargetingUnitBehaviorWeight> battleTargetingStrategyDatabase = Databases.GetDatabase<BattleTargetingUnitBehaviorWeight>(false);

		for (var index = 0; index < this.BattleTargetingUnitBehaviorWeightReferences .Length; index++) {
			var targetingBehaviorWeightRef = this.BattleTargetingUnitBehaviorWeightReferences [index];
			BattleTargetingUnitBehaviorWeight TargetingBehaviorWeightRef;
			if (battleTargetingStrategyDatabase.TryGetValue(targetingBehaviorWeightRef, out TargetingBehaviorWeightRef))
			{
				// The references are resolved again instead of remembering what was added, so this
				// mirrors the apply pass only if the list and the database are unchanged.
				battleEffectContext.Target.Unit.RemoveBattleTargetingUnitBehaviorWeight(TargetingBehaviorWeightRef, this.ApplicationMethod);
			}
		}
	}
}
