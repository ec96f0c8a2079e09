/*
 * Server turn phase that configures and starts the AI scheduler. Begin logs a debug order through
 * the "server" controller and starts RunAsync. Run steps the coroutine until it finishes. It then
 * waits until there is no scheduler, or the scheduler stops processing, before moving to
 * GameServerState_Turn_Main.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class GameServerState_Turn_AI : GameServerState
{
	private Coroutine coroutine;

	public GameServerState_Turn_AI(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		base.GameServer.GetPlayerControllerById("server").PostOrder(new OrderDebugInfo("GameServerState.Begin", new string[]
		{
			"ServerState",
			"Turn_AI",
			"Begin"
		}));
		this.coroutine = Coroutine.StartCoroutine(this.RunAsync(), null);
	}

	public override void Run()
	{
		base.Run();
		if (!this.coroutine.IsFinished)
		{
			this.coroutine.Run();
		}
		else if (base.GameServer.AIScheduler == null || !base.GameServer.AIScheduler.IsProcessing)
		{
			base.GameServer.PostStateChange(typeof(GameServerState_Turn_Main), new object[0]);
		}
	}

	private IEnumerator RunAsync()
	{
		if (base.GameServer.AIScheduler == null)
		{
			yield break;
		}
		if (!base.GameServer.AIScheduler.Initialized)
		{
			// The scheduler loads the game once, before any empire's AI state is changed.
			yield return base.GameServer.AIScheduler.LoadGame(base.GameServer.Game);
		}
		if (base.GameServer.AIScheduler != null)
		{
			for (int i = 0; i < base.GameServer.Game.Empires.Length; i++)
			{
				MajorEmpire majorEmpire = base.GameServer.Game.Empires[i] as MajorEmpire;
				if (majorEmpire == null)
				{
					// The loop stops at the first empire that is not a MajorEmpire, so later
					// entries are not visited.
					break;
				}
				AIPlayer.PlayerState playerState;
				if (base.GameServer.AIScheduler.TryGetMajorEmpireAIState(majorEmpire, out playerState))
				{
					string keyLobbyDataEmpire = string.Format("Empire{0}", majorEmpire.Index);
					string lobbyDataEmpire = base.GameServer.Session.GetLobbyData<string>(keyLobbyDataEmpire, null);
					if (!string.IsNullOrEmpty(lobbyDataEmpire))
					{
						// Lobby data such as key "Empire2" holding a value starting with "AI"
						// marks an AI slot. The EnableAIOnEmpire0 preference also makes the first
						// empire in the array AI-driven.
						if (lobbyDataEmpire.StartsWith("AI") || (Cyrotor.Unity.Framework.Application.FantasyPreferences.EnableAIOnEmpire0 && i == 0))
						{
							// An AI in the NotLoaded state is left as it is rather than activated.
							if (playerState != AIPlayer.PlayerState.NotLoaded)
							{
								base.GameServer.AIScheduler.ChangeMajorEmpireAIState(majorEmpire, AIPlayer.PlayerState.Active);
							}
						}
						else if (playerState != AIPlayer.PlayerState.Silent)
						{
							base.GameServer.AIScheduler.ChangeMajorEmpireAIState(majorEmpire, AIPlayer.PlayerState.Silent);
						}
					}
				}
			}
			base.GameServer.AIScheduler.Start();
		}
		yield break;
	}
}
