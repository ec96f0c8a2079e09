using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.View;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Battles in a game started as the Player starts it: the attack posted through the human empire's player controller,
    /// the human contenders' answers posted as the battle panels and the battlefield post them; the AI empire answers.
    /// </summary>
    [Collection("Engine")]
    public class EncounterTests
    {
        /// <summary>
        /// An army attacks the other empire's army beside it; an instant encounter ends without a battle; else the
        /// contenders join and acknowledge, deploy, count down, fight the rounds of the sequence's phases after their
        /// targeting, and the encounter reports and ends: the units' health comes back to them, the dead defender's
        /// army goes, and the attacker stays on its tile out of any encounter.
        /// </summary>
        [Fact]
        public void AnArmyAttacksAnArmyBesideItAndTheWinnerKeepsTheField()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            Army[] armies = EncounterTests.SpawnArmiesBeside(game, playerController);
            Army attacker = armies[0];
            Army defender = armies[1];
            global::Empire other = (global::Empire)defender.Empire;
            WorldPosition spawn = attacker.WorldPosition;
            List<Unit> attackers = attacker.StandardUnits.ToList();
            GameEntityGUID defenderUnit = defender.StandardUnits.Single().GUID;

            IBattleEncounterRepositoryService battleEncounters = game.GetService<IBattleEncounterRepositoryService>();
            Assert.Equal(new[] { "Setup", "Deployment", "BattleHasEnded" }, EncounterTests.Fight(game, playerController, new OrderAttack(empire.Index, attacker.GUID, defender.GUID) { Instant = true }));
            Assert.Single(defender.StandardUnits);
            List<string> seen = EncounterTests.Fight(game, playerController, new OrderAttack(empire.Index, attacker.GUID, defender.GUID));
            Assert.Equal(new[] { "Setup", "Deployment", "BattleIsPending", "BattleIsInProgress", "Targeting", "Round0.0", "Round0.1", "Round0.-1", "BattleIsReporting", "BattleHasEnded" }, seen);
            Assert.Empty(battleEncounters);
            Assert.Empty(other.GetAgency<DepartmentOfDefense>().Armies);
            Assert.False(game.GetService<IGameEntityRepositoryService>().Contains(defenderUnit));
            Assert.Same(attacker, empire.GetAgency<DepartmentOfDefense>().Armies.Single());
            Assert.Equal(spawn, attacker.WorldPosition);
            Assert.False(attacker.IsInEncounter);
            Assert.Equal(new[] { 70f, 100f }, attackers.Select(unit => unit.GetPropertyValue(SimulationProperties.Health)));
            ArmyUnitTests.EndTurn(game);
            Assert.Empty(game.GetService<IEncounterRepositoryService>());
            Assert.False(attacker.IsInEncounter);
            EngineLoop.Reset();
        }

        /// <summary>
        /// Orders of one frame do not tear an encounter: a settler army whose city founding is under way cannot be
        /// attacked, and a settler army under attack cannot found a city (the armies are locked until the encounter ends).
        /// </summary>
        [Fact]
        public void AnArmyFoundingACityCannotBeAttackedNorCanAnAttackedArmyFoundACity()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            global::Empire[] empires = game.Empires.OfType<MajorEmpire>().ToArray();
            ArmyAction colonization = Databases.GetDatabase<ArmyAction>(false).GetValue("ArmyActionColonization");
            for (int index = 0; index < 2; index++)
            {
                global::Empire settlers = empires[index];
                global::Empire attackers = empires[1 - index];
                Army settler = settlers.GetAgency<DepartmentOfDefense>().Armies.First();
                WorldPosition beside = Enumerable.Range(0, 6).Select(direction => game.GetService<IWorldPositionningService>().GetNeighbourTile(settler.WorldPosition, (WorldOrientation)direction)).First(tile => DepartmentOfDefense.CheckWhetherTargetPositionIsValidForUseAsArmySpawnLocation(tile, PathfindingMovementCapacity.Ground));
                Assert.True(ArmyUnitTests.Post(attackers.PlayerControllers.Server, new OrderSpawnArmy(attackers.Index, beside, "UnitDesignSoldier")));
                Ticket colonize = null;
                Ticket attack;
                if (index == 0)
                {
                    colonization.Execute(settler, settlers.PlayerControllers.Server, out colonize, null);
                }

                attackers.PlayerControllers.Server.PostOrder(new OrderAttack(attackers.Index, attackers.GetAgency<DepartmentOfDefense>().Armies.Last().GUID, settler.GUID) { Instant = true }, out attack);
                if (index == 1)
                {
                    colonization.Execute(settler, settlers.PlayerControllers.Server, out colonize, null);
                }

                EmpireCityTests.WaitFor(colonize);
                EmpireCityTests.WaitFor(attack);
                Assert.Equal(index == 0, colonize.PostOrderResponse == PostOrderResponse.Processed);
                Assert.Equal(index == 1, attack.PostOrderResponse == PostOrderResponse.Processed);
            }

            EngineLoop.Reset();
        }

        /// <summary>
        /// An army on a district of the other empire's besieged city assaults it through the city's centre: the city's
        /// garrison fights as the defender, and once its defenders have fallen OrderCityEncounterEnd gives the city to the
        /// attacking empire.
        /// </summary>
        [Fact]
        public void AnArmyAssaultsABesiegedCityAndTakesItOnceItsDefendersFall()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            global::Empire other = game.Empires.OfType<MajorEmpire>().First(major => major != empire);
            City city = EmpireCityTests.FoundCity(game, playerController);
            EncounterTests.DisbandStartingArmy(playerController, other);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderSwapCityOwner(empire.Index, city.GUID, other.Index)));
            District[] exploitations = city.Districts.Where(district => district.Type == DistrictType.Exploitation).ToArray();
            Assert.True(ArmyUnitTests.Post(playerController, new OrderSpawnArmy(other.Index, exploitations[1].WorldPosition, "UnitDesignSoldier")));
            Army militia = other.GetAgency<DepartmentOfDefense>().Armies.Single();
            Assert.True(ArmyUnitTests.Post(playerController, new OrderTransferUnits(other.Index, militia.GUID, city.GUID, militia.StandardUnits.Select(unit => unit.GUID).ToArray())));
            Assert.True(ArmyUnitTests.Post(playerController, new OrderSpawnArmy(empire.Index, exploitations[0].WorldPosition, "UnitDesignSoldier", "UnitDesignSoldier")));
            Army army = empire.GetAgency<DepartmentOfDefense>().Armies.Single();
            Assert.True(ArmyUnitTests.Post(playerController, new OrderToggleSiege(empire.Index, city.GUID, army.GUID, true)));

            District centre = city.Districts.Single(district => district.Type == DistrictType.Center);
            List<string> seen = EncounterTests.Fight(game, playerController, new OrderAttack(empire.Index, army.GUID, centre.GUID));
            Assert.Contains("Round0.0", seen);
            Assert.Equal("BattleHasEnded", seen.Last());
            Assert.Empty(game.GetService<IBattleEncounterRepositoryService>());
            Assert.Same(empire, city.Empire);
            Assert.Contains(city, empire.GetAgency<DepartmentOfTheInterior>().Cities);
            Assert.Equal(2, army.StandardUnits.Count);
            EngineLoop.Reset();
        }

        /// <summary>
        /// In the targeting phase the human contender aims its units (as its targeting cursor aims them) at the second
        /// of the defender's two units; the simulation has them strike it in the first round, not the first, the nearest.
        /// </summary>
        [Fact]
        public void TheTargetingChosenInTheTargetingPhaseReachesTheSimulation()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            global::Empire other = game.Empires.OfType<MajorEmpire>().First(major => major != empire);
            WorldPosition spawn = game.World.SpawnLocations[empire.Index];
            WorldPosition beside = Enumerable.Range(0, 6).Select(direction => game.GetService<IWorldPositionningService>().GetNeighbourTile(spawn, (WorldOrientation)direction)).First(tile => DepartmentOfDefense.CheckWhetherTargetPositionIsValidForUseAsArmySpawnLocation(tile, PathfindingMovementCapacity.Ground));
            EncounterTests.DisbandStartingArmy(playerController, empire);
            EncounterTests.DisbandStartingArmy(playerController, other);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderSpawnArmy(empire.Index, spawn, "UnitDesignSoldier", "UnitDesignSoldier")));
            Assert.True(ArmyUnitTests.Post(playerController, new OrderSpawnArmy(other.Index, beside, "UnitDesignSoldier", "UnitDesignSoldier")));
            Army attacker = empire.GetAgency<DepartmentOfDefense>().Armies.Single();
            Army defender = other.GetAgency<DepartmentOfDefense>().Armies.Single();
            GameEntityGUID[] defenders = defender.StandardUnits.Select(unit => unit.GUID).ToArray();

            IEncounterRepositoryService encounters = game.GetService<IEncounterRepositoryService>();
            float[] health = null;
            encounters.EncounterRepositoryChange += (sender, e) =>
            {
                Encounter encounter;
                if (encounters.TryGetValue(e.EncounterGUID, out encounter))
                {
                    encounter.TargetingPhaseStart += (s, args) => attacker.StandardUnits.ToList().ForEach(unit => playerController.PostOrder(new OrderChangeUnitTargeting(encounter.GUID, encounter.Contenders.Single(match => match.Empire == empire).GUID, unit.GUID, defenders[1], beside)));
                    encounter.RoundUpdate += (s, args) => health = health ?? defenders.Select(guid => encounter.Contenders.SelectMany(contender => contender.EncounterUnits).Single(unit => unit.Unit.GUID == guid).UnitDuplicatedSimulationObject.GetPropertyValue(SimulationProperties.Health)).ToArray();
                }
            };
            Assert.Equal("BattleHasEnded", EncounterTests.Fight(game, playerController, new OrderAttack(empire.Index, attacker.GUID, defender.GUID)).Last());
            Assert.True(health[1] < health[0], string.Join(",", health));
            EngineLoop.Reset();
        }

        /// <summary>
        /// Each contender joins deployed on its area, facing the other, its units on the template's front line; the
        /// deployment panel's Backward and Forward move the human contender's units one column back and forth, a unit moved
        /// as the deployment cursor moves it goes to its tile, and the simulation spawns the units where they were left.
        /// </summary>
        [Fact]
        public void TheDeploymentChangedInTheDeploymentPhaseReachesTheSimulation()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            Army[] armies = EncounterTests.SpawnArmiesBeside(game, playerController);
            IEncounterRepositoryService encounters = game.GetService<IEncounterRepositoryService>();
            List<WorldPosition[]> deployed = new List<WorldPosition[]>();
            WorldPosition[] spawned = null;
            DeploymentArea area = null;
            encounters.EncounterRepositoryChange += (sender, e) =>
            {
                Encounter encounter;
                if (encounters.TryGetValue(e.EncounterGUID, out encounter))
                {
                    System.Func<Contender, WorldPosition[]> positions = contender => contender.Deployment.UnitDeployment.Select(unit => unit.WorldPosition).ToArray();
                    encounter.EncounterStateChange += (s, args) =>
                    {
                        Contender contender = encounter.Contenders.SingleOrDefault(match => match.Empire == playerController.Empire);
                        if (args.EncounterState != EncounterState.Deployment)
                        {
                            return;
                        }
                        Contender enemy = encounter.Contenders.Single(match => match != contender);
                        Assert.Equal(contender.WorldOrientation, enemy.WorldOrientation.Rotate(3));
                        Assert.All(encounter.Contenders, match => Assert.All(positions(match), position => Assert.True(match.Deployment.DeploymentArea.Contains(position))));
                        area = contender.Deployment.DeploymentArea;
                        deployed.Add(positions(contender));
                        playerController.PostOrder(new OrderChangeDeployment(encounter.GUID, contender.GUID, OrderChangeDeployment.ChangeAction.Backward));
                        playerController.PostOrder(new OrderChangeDeployment(encounter.GUID, contender.GUID, OrderChangeDeployment.ChangeAction.Forward));
                        playerController.PostOrder(new OrderChangeUnitDeployment(encounter.GUID, contender.GUID, armies[0].StandardUnits[0].GUID, area.RelativePositionToWorldPosition(new WorldPosition(-1, 1))));
                    };
                    encounter.ContenderDeploymentChange += (s, args) => deployed.Add(positions(args.Contender));
                    encounter.TargetingPhaseStart += (s, args) => spawned = spawned ?? armies[0].StandardUnits.Select(unit => encounter.Contenders.SelectMany(contender => contender.EncounterUnits).Single(match => match.Unit == unit).WorldPosition).ToArray();
                }
            };
            Assert.Equal("BattleHasEnded", EncounterTests.Fight(game, playerController, new OrderAttack(playerController.Empire.Index, armies[0].GUID, armies[1].GUID)).Last());
            System.Func<int, int, WorldPosition> at = (row, column) => area.RelativePositionToWorldPosition(new WorldPosition((short)row, (short)column));
            Assert.Equal(new[] { new[] { at(0, 0), at(-1, 0) }, new[] { at(0, 1), at(-1, 1) }, new[] { at(0, 0), at(-1, 0) }, new[] { at(-1, 1), at(-1, 0) } }, deployed);
            Assert.Equal(deployed.Last(), spawned);
            EngineLoop.Reset();
        }

        /// <summary>
        /// In the targeting phase the human contender changes its army's strategy (as its strategy panel does), one
        /// unit's (as its unit card does) and plays a user battle action of its soldiers (as its actions panel does): the
        /// simulation reports the army's strategy and the action's states in the rounds, and the unit's strategy comes back.
        /// </summary>
        [Fact]
        public void TheStrategiesAndTheBattleActionSentDuringTheBattleReachTheSimulation()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            Army attacker = EncounterTests.SpawnArmiesBeside(game, playerController)[0];
            BattleActionUser battleActionUser = (BattleActionUser)Databases.GetDatabase<BattleAction>(false).GetValue("BattleActionUserRally");
            UnitBodyDefinition soldier = Databases.GetDatabase<UnitBodyDefinition>(false).GetValue("UnitBodySoldier");

            IEncounterRepositoryService encounters = game.GetService<IEncounterRepositoryService>();
            List<string> seen = new List<string>();
            Contender contender = null;
            encounters.EncounterRepositoryChange += (sender, e) =>
            {
                Encounter encounter;
                if (encounters.TryGetValue(e.EncounterGUID, out encounter))
                {
                    encounter.TargetingPhaseStart += (s, args) =>
                    {
                        contender = encounter.Contenders.Single(match => match.Empire == playerController.Empire);
                        playerController.PostOrder(new OrderChangeStrategy(encounter.GUID, contender.GUID, "BattleTargetingStrategyDefense"));
                        playerController.PostOrder(new OrderChangeUnitStrategy(encounter.GUID, contender.GUID, attacker.StandardUnits[0].GUID, "BattleTargetingStrategyHoldPosition"));
                        playerController.PostOrder(new OrderPlayBattleAction(encounter.GUID, contender.GUID, battleActionUser, soldier));
                    };
                    encounter.BattleActionStateChange += (s, args) => seen.Add(args.BattleActionName + "." + args.BattleActionState);
                    encounter.RoundUpdate += (s, args) => seen.Add(contender.Strategy);
                }
            };
            Assert.Equal("BattleHasEnded", EncounterTests.Fight(game, playerController, new OrderAttack(playerController.Empire.Index, attacker.GUID, game.Empires.OfType<MajorEmpire>().First(major => major != playerController.Empire).GetAgency<DepartmentOfDefense>().Armies.Single().GUID)).Last());
            Assert.Equal(new[] { "BattleActionUserRally.InProgress", "BattleActionUserRally.InProgress", "BattleTargetingStrategyDefense", "BattleActionUserRally.Finished", "BattleActionUserRally.Finished", "BattleTargetingStrategyDefense", "BattleTargetingStrategyDefense" }, seen);
            Assert.Equal("BattleTargetingStrategyHoldPosition", contender.EncounterUnits[0].Strategy);
            EngineLoop.Reset();
        }

        /// <summary>
        /// Once the battle has ended its notification opens the end-of-battle panel, whose unit lists show each side's
        /// units with what they have left: the attacker's wounded soldier and the defender's fallen one.
        /// </summary>
        [Fact]
        public void TheEndOfBattlePanelListsEachSidesUnitsWithTheirLosses()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            Army[] armies = EncounterTests.SpawnArmiesBeside(game, playerController);
            // The two empires meet there: the player closes the meeting's notification, which shows first.
            EngineLoop.Run(5);
            Services.GetService<Cyrotor.Unity.Gui.IGuiService>().GetGuiPanel<NotificationPanelMajorFactionDiscovery>().Hide(true);
            Assert.Equal("BattleHasEnded", EncounterTests.Fight(game, playerController, new OrderAttack(playerController.Empire.Index, armies[0].GUID, armies[1].GUID)).Last());
            EngineLoop.Run(5);

            NotificationPanelEncounterEnded panel = Services.GetService<Cyrotor.Unity.Gui.IGuiService>().GetGuiPanel<NotificationPanelEncounterEnded>();
            Assert.True(panel.IsVisible);
            System.Func<ContenderPanel, IEnumerable<float>> health = side => side.BattleUnitsListPanel.UnitsTable.GetComponentsInChildren<UnitGuiItem>().Select(item => item.GuiUnit.Health);
            Assert.Equal(new[] { 70f, 100f }, health(panel.PlayerContenderPanel));
            Assert.Equal(new[] { 0f }, health(panel.EnemyContenderPanel));
            EngineLoop.Reset();
        }

        /// <summary>
        /// The human's army, selected with a click, attacks a minor army beside it: once the contenders have joined, the
        /// human's empire is told of the encounter's setup, whose notification opens the setup panel, and its automatic
        /// battle (as a click sends it) closes it; the cursor becomes the encounter's deployment cursor and the world screen
        /// shows the battle panel with its deployment panel, whose Ready (as a click sends it) readies the contender at once;
        /// the targeting panel's Ready ends the targeting phase, and the battle plays to its end: the battle panel goes and
        /// the end-of-battle panel shows. The contender is readied once (the world encounter's ready timer, which ends in the
        /// battle, does not take it out of its round). The encounter's notifications go when the turn's end disposes it.
        /// </summary>
        [Fact]
        public void TheSelectedArmysBattleGoesThroughItsBattlePanelsToItsEnd()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            Army[] armies = EncounterTests.SpawnArmiesBeside(game, playerController, game.Empires.OfType<MinorEmpire>().First());
            CursorManager cursorManager = (CursorManager)Services.GetService<ICursorService>();
            WorldView worldView = (WorldView)Services.GetService<IViewService>().CurrentView;
            GameObject entity;
            Assert.True(worldView.CurrentWorldViewTechnique.GetService<IWorldEntityFactoryService>().TryGetValue(armies[0].GUID, out entity));
            cursorManager.Click(MouseButton.Left, entity.GetComponent<WorldArmy>().CursorTarget);
            Assert.IsType<ArmyWorldCursor>(cursorManager.CurrentCursor);

            Cyrotor.Unity.Gui.IGuiService guiService = Services.GetService<Cyrotor.Unity.Gui.IGuiService>();
            MetaPanelBattle battlePanel = guiService.GetGuiPanel<MetaPanelBattle>();
            Assert.True(ArmyUnitTests.Post(playerController, new OrderAttack(playerController.Empire.Index, armies[0].GUID, armies[1].GUID)));
            NotificationPanelEncounterSetup setupPanel = guiService.GetGuiPanel<NotificationPanelEncounterSetup>();
            EncounterTests.RunUntil(() => setupPanel.IsVisible);
            Assert.Equal(2, setupPanel.Encounter.Contenders.Count);
            EncounterTests.Click(setupPanel.ButtonAuto, "OnAutoCB", setupPanel);
            EncounterTests.RunUntil(() => battlePanel.BattleDeploymentPanel.IsVisible);
            Assert.False(setupPanel.IsVisible);
            Encounter encounter = Assert.IsType<EncounterDeploymentWorldCursor>(cursorManager.CurrentCursor).Encounter;
            Assert.Same(encounter, battlePanel.Encounter);
            Contender contender = encounter.Contenders.Single(match => match.Empire == playerController.Empire);
            List<ContenderState> states = new List<ContenderState>();
            encounter.ContenderStateChange += (sender, e) =>
            {
                if (e.Contender == contender)
                {
                    states.Add(e.ContenderState);
                }
            };
            EncounterTests.Click(battlePanel.BattleDeploymentPanel.LaunchButton, "OnLaunchCB", battlePanel.BattleDeploymentPanel);
            EngineLoop.Run(5);
            Assert.Contains(ContenderState.ReadyForBattle, states);

            EncounterTests.RunUntil(() => battlePanel.BattleTargetingPanel.IsVisible);
            Assert.IsType<EncounterTargetingPhaseWorldCursor>(cursorManager.CurrentCursor);
            EncounterTests.Click(battlePanel.BattleTargetingPanel.ReadyButton, "OnReadyCB", battlePanel.BattleTargetingPanel);
            EncounterTests.RunUntil(() => encounter.EncounterState == EncounterState.BattleHasEnded);
            EngineLoop.Run(5);
            Assert.False(battlePanel.IsVisible);
            Assert.True(guiService.GetGuiPanel<NotificationPanelEncounterEnded>().IsVisible);
            Assert.Contains(ContenderState.RoundInProgress, states);
            Assert.Single(states, ContenderState.ReadyForBattle);
            List<global::GuiNotification> notifications = Services.GetService<Cyrotor.Unity.Gui.IGuiNotificationService>().GuiNotifications;
            Assert.Contains(notifications, notification => notification is GuiNotificationEncounter && ((GuiNotificationEncounter)notification).Encounter == encounter);
            game.GetService<IEncounterRepositoryService>().OnEncounterDisposed(encounter.GUID);
            Assert.DoesNotContain(notifications, notification => notification is GuiNotificationEncounter);
            EngineLoop.Reset();
        }

        /// <summary>
        /// In a timed encounter (Settings/Game/TimedEncounter) the deployment panel counts the phase down; a human
        /// contender that does not ready itself is readied by its world encounter once its 20 seconds have passed, before
        /// the server's deadline, and the battle goes on.
        /// </summary>
        [Fact]
        public void ATimedEncounterReadiesTheHumanContenderAfterItsTime()
        {
            EngineLoop.Reset();
            Registry registry = Cyrotor.Unity.Framework.Application.Registry;
            registry.SetValue<string>("Settings/Game/TimedEncounter", "True");
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            Army[] armies = EncounterTests.SpawnArmiesBeside(game, playerController, game.Empires.OfType<MinorEmpire>().First());
            MetaPanelBattle battlePanel = Services.GetService<Cyrotor.Unity.Gui.IGuiService>().GetGuiPanel<MetaPanelBattle>();
            Assert.True(ArmyUnitTests.Post(playerController, new OrderAttack(playerController.Empire.Index, armies[0].GUID, armies[1].GUID)));
            EncounterTests.RunUntil(() => battlePanel.BattleDeploymentPanel.IsVisible);
            registry.SetValue<string>("Settings/Game/TimedEncounter", "False");
            Encounter encounter = battlePanel.Encounter;
            Contender contender = encounter.Contenders.Single(match => match.Empire == playerController.Empire);
            Assert.True(battlePanel.BattleDeploymentPanel.DurationProgress.Visible);
            double shown = global::Game.Time;
            EncounterTests.RunUntil(() => contender.ContenderState == ContenderState.ReadyForBattle);
            Assert.InRange(global::Game.Time - shown, 19.5, 21.0);
            Assert.True(global::Game.Time < encounter.DeployementPhaseTime.EndTime);
            EncounterTests.RunUntil(() => encounter.EncounterState == EncounterState.BattleIsPending);
            // Once the panel is hidden, its countdown no longer writes the bar.
            EncounterTests.RunUntil(() => !battlePanel.BattleDeploymentPanel.IsVisible);
            battlePanel.BattleDeploymentPanel.DurationProgress.PercentLeft = -1f;
            EngineLoop.Run(2);
            Assert.Equal(-1f, battlePanel.BattleDeploymentPanel.DurationProgress.PercentLeft);
            EngineLoop.Reset();
        }

        /// <summary>
        /// Disbands both major empires' starting armies and spawns the human empire's army of two soldiers on its spawn
        /// location and an army of one beside it, of the other major empire or of the defender given; gives the attacker and
        /// the defender.
        /// </summary>
        internal static Army[] SpawnArmiesBeside(global::Game game, PlayerController playerController, global::Empire defender = null)
        {
            global::Empire empire = (global::Empire)playerController.Empire;
            global::Empire other = game.Empires.OfType<MajorEmpire>().First(major => major != empire);
            WorldPosition spawn = game.World.SpawnLocations[empire.Index];
            WorldPosition beside = Enumerable.Range(0, 6).Select(direction => game.GetService<IWorldPositionningService>().GetNeighbourTile(spawn, (WorldOrientation)direction)).First(tile => DepartmentOfDefense.CheckWhetherTargetPositionIsValidForUseAsArmySpawnLocation(tile, PathfindingMovementCapacity.Ground));
            foreach (global::Empire major in new[] { empire, other })
            {
                EncounterTests.DisbandStartingArmy(playerController, major);
            }

            defender = defender ?? other;
            Assert.True(ArmyUnitTests.Post(playerController, new OrderSpawnArmy(empire.Index, spawn, "UnitDesignSoldier", "UnitDesignSoldier")));
            Assert.True(ArmyUnitTests.Post(playerController, new OrderSpawnArmy(defender.Index, beside, "UnitDesignSoldier")));
            return new[] { empire.GetAgency<DepartmentOfDefense>().Armies.Single(), defender.GetAgency<DepartmentOfDefense>().Armies.Last() };
        }

        /// <summary>
        /// A click on a battle panel's button, as the scene wires it to the panel's callback.
        /// </summary>
        private static void Click(AgeControlButton button, string method, MonoBehaviour panel)
        {
            button.OnActivateMethod = method;
            button.OnActivateObject = panel.gameObject;
            button.Click();
        }

        private static void RunUntil(System.Func<bool> condition)
        {
            for (int frame = 0; frame < 2000 && !condition(); frame++)
            {
                EngineLoop.Update();
            }

            Assert.True(condition());
        }

        internal static void DisbandStartingArmy(PlayerController playerController, global::Empire empire)
        {
            Assert.True(ArmyUnitTests.Post(playerController, new OrderDisbandUnits(empire.Index, empire.GetAgency<DepartmentOfDefense>().Armies.Single().StandardUnits.Select(unit => unit.GUID).ToArray())));
        }

        /// <summary>
        /// Posts the attack and runs frames until the encounter it creates has ended; the human empire's contenders answer
        /// as its battle panels answer (its world encounter posts the end of the deployment and of each round), the AI
        /// empire's through its encounter layer. Gives the client encounter's states, targeting phases and rounds
        /// (phase.round) in their order.
        /// </summary>
        internal static List<string> Fight(global::Game game, PlayerController playerController, OrderAttack attack)
        {
            IEncounterRepositoryService encounters = game.GetService<IEncounterRepositoryService>();
            List<string> seen = new List<string>();
            System.EventHandler<EncounterRepositoryChangeEventArgs> join = (sender, e) =>
            {
                Encounter encounter;
                if (!encounters.TryGetValue(e.EncounterGUID, out encounter))
                {
                    return;
                }

                System.Action<System.Func<Contender, Order>> answer = make => encounter.Contenders.Where(contender => contender.Empire == playerController.Empire).ToList().ForEach(contender => playerController.PostOrder(make(contender)));
                encounter.EncounterStateChange += (s, args) =>
                {
                    seen.Add(args.EncounterState.ToString());
                    if (args.EncounterState == EncounterState.Deployment)
                    {
                        answer(contender => new OrderReadyForBattle(encounter.GUID, contender.GUID));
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
                };
            };

            encounters.EncounterRepositoryChange += join;
            Assert.True(ArmyUnitTests.Post(playerController, attack));
            IBattleEncounterRepositoryService battleEncounters = game.GetService<IBattleEncounterRepositoryService>();
            Assert.Single(battleEncounters);
            for (int frame = 0; frame < 5000 && (battleEncounters.Any() || !seen.Contains("BattleHasEnded")); frame++)
            {
                EngineLoop.Update();
            }

            encounters.EncounterRepositoryChange -= join;
            return seen;
        }
    }
}
