/*
 * Forwards a heal hit to the target unit's stat-change alteration, at most once per attacker per
 * round, and resets the per-attacker list on each round start. OnAlterationAdded must run before
 * events arrive because it creates that list.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class Alteration_Heal : Alteration
{
	protected List<GameEntityGUID> alreadyNotifyStatChangeThisRound;

	protected WorldBattleUnit worldBattleUnit;

	private readonly StaticString name = new StaticString("Alteration_Heal");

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
				Heal((WorldBattleUnit.HitInformation)parameters[0]);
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
		worldBattleUnit = base.gameObject.GetComponent<WorldBattleUnit>();
	}

	protected void Heal(WorldBattleUnit.HitInformation hitInformation)
	{
		// Later heals from the same attacker in the same round are not reported again.
		if (!alreadyNotifyStatChangeThisRound.Contains(hitInformation.AttackerUnit.Unit.GUID))
		{
			NotifyStatChange(hitInformation);
			alreadyNotifyStatChangeThisRound.Add(hitInformation.AttackerUnit.Unit.GUID);
		}
	}

	protected void NotifyStatChange(WorldBattleUnit.HitInformation hitInformation)
	{
		// Negates Damage, so a hit carrying Damage -15 reports 15 as the heal amount.
		hitInformation.TargetUnit.AlterationController.NotifyEvent(Alteration_UnitStatChange.EventHeal, new object[]
		{
			-hitInformation.Damage
		});
	}
}
