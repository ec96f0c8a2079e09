/*
 * Setup state that holds the encounter until every non-AI player has acknowledged joining for
 * every contender, and then moves to Deployment. Begin caches the player repository, and Run is
 * called repeatedly to re-check the acknowledgements. Acknowledgements are matched by each
 * player's SteamID.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

public class BattleEncounterState_Setup_WaitForContendersAcknowledge : BattleEncounterState
{
    private IPlayerRepositoryService PlayerRepositoryService { get; set; }

    public BattleEncounterState_Setup_WaitForContendersAcknowledge(BattleEncounter battleEncounter) : base(battleEncounter)
    {
    }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
        var gameService = Services.GetService<IGameService>();
        this.PlayerRepositoryService = gameService.Game.Services.GetService<IPlayerRepositoryService>();
    }

    public override void Run()
    {
        base.Run();

        // When the repository service is missing, the check is skipped and the state advances at
        // once. With zero contenders it also advances immediately.
        if (this.PlayerRepositoryService != null)
        {
            for (int i = 0; i < this.BattleEncounter.BattleContenders.Count; i++)
            {
                var battleContender = this.BattleEncounter.BattleContenders[i];

                foreach (var player in this.PlayerRepositoryService)
                {
                    if (player.Type == PlayerType.AI)
                    {
                        continue;
                    }

                    if (battleContender.ContenderJoinAcknowledges.Contains(player.SteamID) == false)
                    {
                        // Leaves the state unchanged, so the next Run checks again; one missing
                        // acknowledgement blocks the whole encounter.
                        return;
                    }
                }
            }
        }

        this.BattleEncounter.PostStateChange(typeof(BattleEncounterState_Deployment));
    }
}
