/*
 * Derives a player's displayed state from game and session services. Encounter involvement is
 * checked first, then the client turn state for human players or the AI scheduler for AI players.
 * The result is written back through the ref parameter.
 */
using System;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;


public abstract class PlayerHelper
{
	protected PlayerHelper()
	{
	}

    public static void ComputePlayerState(ref Player player)
    {
        IGameService service = Services.GetService<IGameService>();
        IEncounterRepositoryService encounterRepositoryService = service.Game.Services.GetService<IEncounterRepositoryService>();
        // Playing is the default and remains the result for any player type other than Human or
        // AI. It also remains for an AI player whose empire is not yet ready while a game server
        // exists.
        player.State = global::PlayerState.Playing;
        // Involvement in an encounter overrides every other rule.
        if (encounterRepositoryService.EmpireIsInvolvedInEncounter(player.Empire.Index))
        {
            player.State = global::PlayerState.InEncounter;
            return;
        }
        if (player.Type == global::PlayerType.Human)
        {
            string gameClientState = player.GameClientState;
            switch (gameClientState)
            {
                case "GameClientState_Turn_Begin":
                case "GameClientState_Turn_Main":
                    player.State = global::PlayerState.Playing;
                    return;
                case "GameClientState_Turn_End":
                case "GameClientState_Turn_Ended":
                case "GameClientState_Turn_Finished":
                case "GameClientState_Turn_FinishedAndLocked":
                    player.State = global::PlayerState.Ready;
                    return;
            }
            // Any client state not listed above, including null, gives Unset.
            player.State = global::PlayerState.Unset;
            return;
        }
        if (player.Type == global::PlayerType.AI)
        {
            ISessionService sessionService = Services.GetService<ISessionService>();
            Session session = sessionService.Session as Session;
            // The AI scheduler can only be asked through a session that hosts the game server;
            // without one, an AI player's state is Unset.
            if (session.GameServer != null)
            {
                AIScheduler aIScheduler = (session.GameServer as GameServer).AIScheduler;
                if (aIScheduler.IsMajorEmpireReady(player.Empire))
                {
                    player.State = global::PlayerState.Ready;
                    return;
                }
            }
            else
            {
                player.State = global::PlayerState.Unset;
            }
        }
    }
}
