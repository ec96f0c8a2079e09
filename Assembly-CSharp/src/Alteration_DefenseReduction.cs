/*
 * Reacts to a defence-reduction hit by forwarding the hit's defence reduction to the target unit's
 * stat-change alteration, at most once per attacker per round. HandleEvent sends this alteration's
 * own named event to DefenseReduction and empties the per-round attacker list on round start.
 * OnAlterationAdded must run before any event arrives, because it creates that list.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Collections.Generic;
using UnityEngine;

public class Alteration_DefenseReduction : Alteration
{
	/// <summary>
	/// GUIDs of attackers whose stat change was already reported this round; emptied on every round
	/// start.
	/// </summary>
	protected List<GameEntityGUID> alreadyNotifyStatChangeThisRound;

	protected WorldBattleUnit worldBattleUnit;

	private readonly StaticString name = new StaticString("Alteration_DefenseReduction");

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
				DefenseReduction((WorldBattleUnit.HitInformation)parameters[0]);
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
		worldBattleUnit = this.GetComponent<WorldBattleUnit>();
	}

	protected void DefenseReduction(WorldBattleUnit.HitInformation hitInformation)
	{
		PlayFx(hitInformation.TargetUnit);
		// A later hit from the same attacker in the same round still reaches PlayFx but sends no
		// further stat notification.
		if (!alreadyNotifyStatChangeThisRound.Contains(hitInformation.AttackerUnit.Unit.GUID))
		{
			NotifyStatChange(hitInformation);
			alreadyNotifyStatChangeThisRound.Add(hitInformation.AttackerUnit.Unit.GUID);
		}
	}

	protected void PlayFx(WorldBattleUnit unit)
	{
	}

	protected void NotifyStatChange(WorldBattleUnit.HitInformation hitInformation)
	{
		// The target unit's alteration controller receives the reduction value unchanged as the
		// only parameter.
		hitInformation.TargetUnit.AlterationController.NotifyEvent(Alteration_UnitStatChange.EventDefense, new object[]
		{
			hitInformation.DefenseReduction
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
