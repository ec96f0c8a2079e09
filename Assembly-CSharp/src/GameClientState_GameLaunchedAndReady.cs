/*
 * Final loading state. Begin sets progress to full with a waiting message, and this state's own
 * code posts no further change.
 */
using System;
using Cyrotor;
using Cyrotor.Diagnostics;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GameClientState_GameLaunchedAndReady : GameClientState
{
	public GameClientState_GameLaunchedAndReady(GameClient gameClient) : base(gameClient)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);

		Progress.SetProgress(1f, "Waiting for server...");
	}

	public override void End(bool abort)
	{
		base.End(abort);
	}
}
