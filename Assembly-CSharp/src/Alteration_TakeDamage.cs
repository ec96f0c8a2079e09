/*
 * Reacts to a damage hit by playing a hit effect named after the unit type on the target's living
 * front-row pawns. It also reports the damage and the critical flag to the target's stat-change
 * alteration. Unlike healing and defence reduction, every hit is reported; the per-round attacker
 * list is only created and cleared here.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class Alteration_TakeDamage : Alteration
{
	protected List<GameEntityGUID> alreadyNotifyStatChangeThisRound;

	protected WorldBattleUnit worldBattleUnit;

	private readonly StaticString name = new StaticString("Alteration_TakeDamage");

	public override StaticString Name
	{
		get
		{
			return name;
		}
	}

	public override Response HandleEvent(StaticString eventName, params object[] parameters)
	{
		if (eventName == Name)
		{
			if (parameters.Length == 1)
			{
				TakeDamage((WorldBattleUnit.HitInformation)parameters[0]);
			}
		}
		else if (eventName == Events.RoundStart)
		{
			alreadyNotifyStatChangeThisRound.Clear();
		}
		return Response.Pass;
	}

	public override void OnAlterationAdded()
	{
		base.OnAlterationAdded();
		alreadyNotifyStatChangeThisRound = new List<GameEntityGUID>();
		worldBattleUnit = GetComponent<WorldBattleUnit>();
	}

	protected void TakeDamage(WorldBattleUnit.HitInformation hitInformation)
	{
		PlayFx(hitInformation.TargetUnit);
		NotifyStatChange(hitInformation);
	}

	protected void PlayFx(WorldBattleUnit unit)
	{
		// Builds the effect name from the unit's UnitType descriptor with the "UnitType" prefix
		// removed, so a descriptor UnitTypeX gives Fx_X_HitDamage_01.
		StaticString staticString = new StaticString("Fx_" + unit.Unit.GetDescriptorNameFromType("UnitType").ToString().Substring("UnitType".Length) + "_HitDamage_01");
		List<WorldBattlePawn> pawnsToPlayFxOn = GetPawnsToPlayFxOn(unit);
		if (pawnsToPlayFxOn != null)
		{
			for (int i = 0; i < pawnsToPlayFxOn.Count; i++)
			{
				// Each chosen pawn receives the effect name through its own alteration controller.
				pawnsToPlayFxOn[i].AlterationController.NotifyEvent(Events.AlterationDefaultFx, new object[]
				{
					staticString
				});
			}
		}
	}

	protected void NotifyStatChange(WorldBattleUnit.HitInformation hitInformation)
	{
		// Sends the damage value and the hit's critical flag, in that order.
		hitInformation.TargetUnit.AlterationController.NotifyEvent(Alteration_UnitStatChange.EventDamage, new object[]
		{
			hitInformation.Damage,
			hitInformation.BattleEffectInstruction.Critical
		});
	}

	protected List<WorldBattlePawn> GetPawnsToPlayFxOn(WorldBattleUnit unit)
	{
		List<WorldBattlePawn> frontPawns = new List<WorldBattlePawn>(unit.WorldPawns);
		// Keeps only living pawns whose formation slot is in front; FormationIndex must be a valid
		// index into the formation's positions.
		frontPawns.RemoveAll((WorldBattlePawn match) => !match.IsAlive || !unit.WorldFormation.WorldFormationPositions[match.FormationIndex].IsFront);
		return frontPawns;
	}
}
