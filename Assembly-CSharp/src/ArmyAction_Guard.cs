/*
 * A toggle army action whose check, once the base check passes, always fails. It reports either
 * LockedInBattle during an encounter or the WIPGuard flag otherwise.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;

public class ArmyAction_Guard : ToggleArmyAction
{
	public override bool CanExecute(Army army, ref List<StaticString> failureFlags, params object[] parameters)
	{
		if (!base.CanExecute(army, ref failureFlags, parameters))
		{
			return false;
		}
		// Extra parameters only add Hidden and do not stop the check, so more flags can follow.
		if (parameters != null && parameters.Length > 0)
		{
			failureFlags.Add(ArmyAction.Hidden);
		}
		if (army.IsInEncounter)
		{
			failureFlags.Add(ArmyAction.LockedInBattle);
			return false;
		}
		failureFlags.Add(WIPGuard);
		return false;
	}
	
	public static readonly StaticString WIPGuard = "WIPGuard";
}
