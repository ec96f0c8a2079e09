using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Battles in a game started as the Player starts it: the attack posted through the human empire's player controller,
    /// the contenders' answers posted as the battle panels and the battlefield post them.
    /// </summary>
    [Collection("Engine")]
    public class EncounterTests
    {
        /// <summary>
        /// B1: an army attacks the other empire's army beside it; the encounter is created, its contenders join and
        /// acknowledge, deploy, count down, fight the rounds of the sequence's phases after their targeting, and the
        /// encounter reports and ends: the units' health comes back to them, the dead defender's army goes, and the
        /// attacker stays on its tile out of any encounter.
        /// </summary>
        [Fact]
        public void B1_AnArmyAttacksAnArmyBesideItAndTheWinnerKeepsTheField()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            global::Empire other = game.Empires.OfType<MajorEmpire>().First(major => major != empire);
            WorldPosition spawn = game.World.SpawnLocations[empire.Index];
            WorldPosition beside = Enumerable.Range(0, 6).Select(direction => game.GetService<IWorldPositionningService>().GetNeighbourTile(spawn, (WorldOrientation)direction)).First(tile => DepartmentOfDefense.CheckWhetherTargetPositionIsValidForUseAsArmySpawnLocation(tile, PathfindingMovementCapacity.Ground));
            Assert.True(ArmyUnitTests.Post(playerController, new OrderSpawnArmy(empire.Index, spawn, "UnitDesignSoldier", "UnitDesignSoldier")));
            Assert.True(ArmyUnitTests.Post(playerController, new OrderSpawnArmy(other.Index, beside, "UnitDesignSoldier")));
            Army attacker = empire.GetAgency<DepartmentOfDefense>().Armies.Single();
            Army defender = other.GetAgency<DepartmentOfDefense>().Armies.Single();
            List<Unit> attackers = attacker.StandardUnits.ToList();
            GameEntityGUID defenderUnit = defender.StandardUnits.Single().GUID;

            // The answers of the battle panels and of the battlefield; the other empire's, that its AI would give, too.
            IEncounterRepositoryService encounters = game.GetService<IEncounterRepositoryService>();
            List<string> seen = new List<string>();
            encounters.EncounterRepositoryChange += (sender, e) =>
            {
                Encounter encounter;
                if (!encounters.TryGetValue(e.EncounterGUID, out encounter))
                {
                    return;
                }

                System.Action<System.Func<Contender, Order>> answer = make => encounter.Contenders.ForEach(contender => (contender.Empire == empire ? playerController : other.PlayerControllers.AI).PostOrder(make(contender)));
                encounter.EncounterStateChange += (s, args) =>
                {
                    seen.Add(args.EncounterState.ToString());
                    if (args.EncounterState == EncounterState.Deployment)
                    {
                        answer(contender => new OrderReadyForBattle(encounter.GUID, contender.GUID));
                    }

                    if (args.EncounterState == EncounterState.BattleIsPending)
                    {
                        answer(contender => new OrderSetDeploymentFinished(encounter.GUID, contender.GUID));
                    }
                };
                encounter.TargetingPhaseStart += (s, args) =>
                {
                    seen.Add("Targeting");
                    answer(contender => new OrderReadyForNextPhase(encounter.GUID, contender.GUID));
                };
                encounter.RoundUpdate += (s, args) =>
                {
                    seen.Add("Round" + encounter.BattlePhaseIndex + "." + encounter.BattleRoundIndex);
                    answer(contender => new OrderReadyForNextRound(encounter.GUID, contender.GUID));
                };
            };

            Assert.True(ArmyUnitTests.Post(playerController, new OrderAttack(empire.Index, attacker.GUID, defender.GUID)));
            IBattleEncounterRepositoryService battleEncounters = game.GetService<IBattleEncounterRepositoryService>();
            Assert.Single(battleEncounters);
            for (int frame = 0; frame < 5000 && (battleEncounters.Any() || !seen.Contains("BattleHasEnded")); frame++)
            {
                EngineLoop.Update();
            }

            Assert.Equal(new[] { "Setup", "Deployment", "BattleIsPending", "BattleIsInProgress", "Targeting", "Round0.0", "Round0.1", "Round0.-1", "BattleIsReporting", "BattleHasEnded" }, seen);
            Assert.Empty(battleEncounters);
            Assert.Empty(other.GetAgency<DepartmentOfDefense>().Armies);
            Assert.False(game.GetService<IGameEntityRepositoryService>().Contains(defenderUnit));
            Assert.Same(attacker, empire.GetAgency<DepartmentOfDefense>().Armies.Single());
            Assert.Equal(spawn, attacker.WorldPosition);
            Assert.False(attacker.IsInEncounter);
            Assert.Equal(new[] { 70f, 100f }, attackers.Select(unit => unit.GetPropertyValue(SimulationProperties.Health)));
            ArmyUnitTests.EndTurn(game);
            Assert.Empty(encounters);
            Assert.False(attacker.IsInEncounter);
            EngineLoop.Reset();
        }
    }
}
