/*
 * Grants ground battle actions to the target unit while the effect is active and takes them back
 * when it ends. ApplyEffect and RemoveEffect walk the same reference list through the BattleAction
 * database and keep only entries that resolve to a BattleActionGround. For each one they call the
 * unit's add or remove method. Removal resolves the references again rather than remembering what
 * was added, so it mirrors the apply pass only while the list and the database stay unchanged.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

public class BattleEffect_BattleActionGround : BattleEffect
{
	public BattleEffect_BattleActionGround()
	{
		// Make this effect works only for duration = 1
		// each time this will be the session where the behaviour is applied to unit
		this.Duration = 1;
	}

	/// <summary>
	/// Each BattleActionGroundReferences XML element becomes one entry; with no elements the array
	/// stays null and both ApplyEffect and RemoveEffect return early.
	/// </summary>
	[XmlElement("BattleActionGroundReferences")]
	public XmlNamedReference[] BattleActionGroundReferences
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
		// A target without a unit is ignored rather than treated as an error.
		if (battleEffectContext.Target.Unit == null)
		{
			return;
		}

		if (this.BattleActionGroundReferences == null)
			return;

		IDatabase<BattleAction> battleActionDatabase = Databases.GetDatabase<BattleAction>(false);

		for (var index = 0; index < this.BattleActionGroundReferences .Length; index++) {
			var actionReference = this.BattleActionGroundReferences [index];
			BattleAction action;
			// References missing from the database, or naming an action that is not a
			// BattleActionGround, are skipped without error, so one bad entry does not stop the
			// rest.
			if (battleActionDatabase.TryGetValue(actionReference, out action))
			{
				var battleActionGround = action as BattleActionGround;
				if(battleActionGround == null)
					continue;
				
				battleEffectContext.Target.Unit.AddBattleActionGround(battleActionGround);
			}
		}
	}

	public override void RemoveEffect(BattleEffectContext battleEffectContext)
	{
		if (battleEffectContext == null)
		{
			throw new ArgumentNullException("battleEffectContext");
		}

		// The base cleanup runs before the unit and reference checks, so it happens even when
		// nothing is taken from a unit.
		base.RemoveEffect(battleEffectContext);

		if (battleEffectContext.Target.Unit == null)
		{
			return;
		}

		if (this.BattleActionGroundReferences == null)
			return;

		IDatabase<BattleAction> battleActionDatabase = Databases.GetDatabase<BattleAction>(false);

		for (var index = 0; index < this.BattleActionGroundReferences .Length; index++) {
			var actionReference = this.BattleActionGroundReferences [index];
			BattleAction action;
			if (battleActionDatabase.TryGetValue(actionReference, out action))
			{
				var battleActionGround = action as BattleActionGround;
				if (battleActionGround == null)
					continue;

				battleEffectContext.Target.Unit.RemoveBattleActionGround(battleActionGround);
			}
		}
	}
}
