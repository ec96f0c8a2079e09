/*
 * Gives unit battle actions to the target unit on apply and withdraws them on remove, passing the
 * effect's ApplicationMethod to both calls. References are resolved through the BattleAction
 * database on each call. Entries that are missing or are not a BattleActionUnit are skipped, so
 * the remove pass reaches the same actions as the apply pass only if the list and the database are
 * unchanged in between.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

public class BattleEffect_BattleActionUnit : BattleEffect
{
	public BattleEffect_BattleActionUnit()
	{
	}

	/// <summary>
	/// The XML element name is singular; each repeated element adds one reference, and an absent
	/// element leaves the array null so both methods return early.
	/// </summary>
	[XmlElement("BattleActionUnitReference")]
	public XmlNamedReference[] BattleActionUnitReferences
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

		if (this.BattleActionUnitReferences == null)
			return;

		IDatabase<BattleAction> battleActionDatabase = Databases.GetDatabase<BattleAction>(false);

		for (var index = 0; index < this.BattleActionUnitReferences .Length; index++) {
			var actionReference = this.BattleActionUnitReferences [index];
			BattleAction action;
			if (battleActionDatabase.TryGetValue(actionReference, out action))
			{
				var battleActionUnit = action as BattleActionUnit;
				if (battleActionUnit == null)
					continue;

				// The same ApplicationMethod is passed again on removal, so adding and removing
				// use matching arguments.
				battleEffectContext.Target.Unit.AddBattleAction(battleActionUnit, this.ApplicationMethod);
			}
		}
	}

	public override void RemoveEffect(BattleEffectContext battleEffectContext)
	{
		if (battleEffectContext == null)
		{
			throw new ArgumentNullException("battleEffectContext");
		}

		// Base cleanup runs first, even when the target has no unit or no references are set.
		base.RemoveEffect(battleEffectContext);

		if (battleEffectContext.Target.Unit == null)
		{
			return;
		}

		if (this.BattleActionUnitReferences == null)
			return;

		IDatabase<BattleAction> battleActionDatabase = Databases.GetDatabase<BattleAction>(false);

		for (var index = 0; index < this.BattleActionUnitReferences .Length; index++) {
			var actionReference = this.BattleActionUnitReferences [index];
			BattleAction action;
			if (battleActionDatabase.TryGetValue(actionReference, out action))
			{
				var battleActionUnit = action as BattleActionUnit;
				if (battleActionUnit == null)
					continue;
				
				// Removal goes through RemoveBattleAttack with the same action and
				// ApplicationMethod that ApplyEffect passed to AddBattleAction.
				battleEffectContext.Target.Unit.RemoveBattleAttack(battleActionUnit, this.ApplicationMethod);
			}
		}
	}
}
