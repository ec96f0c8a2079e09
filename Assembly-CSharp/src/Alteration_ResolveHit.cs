/*
 * Applies a hit to its target unit, then fans it out as separate events for damage, healing,
 * defence reduction and defence boost, each chosen by the sign of the resolved value.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class Alteration_ResolveHit : Alteration
{
	private readonly StaticString name = new StaticString("Alteration_ResolveHit");

	public override StaticString Name
	{
		get
		{
			return name;
		}
	}

	public override Response HandleEvent(StaticString eventName, params object[] parameters)
	{
		if (eventName == Name && parameters.Length == 1)
		{
			ResolveHit((WorldBattleUnit.HitInformation)parameters[0]);
		}
		return Response.Pass;
	}

	protected void ResolveHit(WorldBattleUnit.HitInformation hitInformation)
	{
		// Keeps the hit that ApplyHit returns, so the checks below see the resolved values rather
		// than the incoming ones.
		hitInformation = hitInformation.TargetUnit.ApplyHit(hitInformation, false);
		// With no alteration controller on the target, the hit is applied but no events are
		// raised.
		if (hitInformation.TargetUnit.AlterationController != null)
		{
			// A value of exactly zero raises neither event of its pair; damage and defence are
			// checked independently, so one hit can raise two events.
			if (hitInformation.Damage > 0f)
			{
				hitInformation.TargetUnit.AlterationController.NotifyEvent(Events.AlterationTakeDamage, new object[]
				{
					hitInformation
				});
			}
			else if (hitInformation.Damage < 0f)
			{
				hitInformation.TargetUnit.AlterationController.NotifyEvent(Events.AlterationHeal, new object[]
				{
					hitInformation
				});
			}
			if (hitInformation.DefenseReduction > 0f)
			{
				hitInformation.TargetUnit.AlterationController.NotifyEvent(Events.AlterationDefenseReduction, new object[]
				{
					hitInformation
				});
			}
			else if (hitInformation.DefenseReduction < 0f)
			{
				hitInformation.TargetUnit.AlterationController.NotifyEvent(Events.AlterationDefenseBoost, new object[]
				{
					hitInformation
				});
			}
		}
	}
}
