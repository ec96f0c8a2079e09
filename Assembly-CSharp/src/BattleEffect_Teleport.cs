/*
 * Moves the target unit through the simulation's TeleportUnit in Nearest mode each time the effect
 * is applied; targets without a unit are ignored.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

public class BattleEffect_Teleport : BattleEffect
{
	public BattleEffect_Teleport()
	{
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

		battleEffectContext.Simulation.TeleportUnit(battleEffectContext.Target.Unit, TeleportationMode.Nearest);
	}

	public enum TeleportationMode
	{
		Nearest,
		Reinforcement
	}
}
