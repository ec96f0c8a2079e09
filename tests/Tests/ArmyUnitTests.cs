/*
 * Tests that drive a started game only through orders posted on the active player controller, then
 * check the empire's agencies, the Armies grid map and the treasury. Post runs engine frames until
 * an order's ticket is raised and reports whether it was processed. EndTurn runs frames and asks
 * the end-turn service to end the turn until the next turn's main state is reached. FindReachable
 * scans the tiles around an army and returns the first one whose path length lies in a range. Each
 * test resets the engine loop before it starts a game and again when it finishes.
 */
extern alias player;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Utilities.Maps;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Armies and movement, and units, designs and heroes, in a game started as the Player starts it, the
    /// orders posted through the human empire's player controller.
    /// </summary>
    [Collection("Engine")]
    public class ArmyUnitTests
    {
        /// <summary>
        /// A settler army spawned at the empire's spawn location founds a city; its soldiers join the city's garrison
        /// (OrderTransferUnits: the emptied army goes) and leave it as a new army (OrderTransferGarrisonToNewArmy), which
        /// disbands a unit and walks a path found by pathfinding (OrderGoTo): its movement points are spent, the Armies
        /// map follows it, and the rest of the path is walked at the turn's end.
        /// </summary>
        [Fact]
        public void AnArmyFromACityGarrisonDisbandsAUnitAndMovesAlongItsPathOverTurns()
        {
            // The loop is reset first so that a game left running by an earlier test in the shared
            // "Engine" collection does not carry its state into this one.
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            DepartmentOfDefense defense = empire.GetAgency<DepartmentOfDefense>();
            GridMap<Army> armiesMap = (GridMap<Army>)game.World.Atlas.GetMap(WorldAtlas.Maps.Armies);
            WorldPosition spawn = game.World.SpawnLocations[empire.Index];

            // The starting army's units are disbanded so that the empire has no army left, and the
            // spawned army below is the only one that Single() can find.
            Assert.True(ArmyUnitTests.Post(playerController, new OrderDisbandUnits(empire.Index, defense.Armies.Single().StandardUnits.Select(unit => unit.GUID).ToArray())));
            Assert.True(ArmyUnitTests.Post(playerController, new OrderSpawnArmy(empire.Index, spawn, "UnitDesignSettler", "UnitDesignSoldier", "UnitDesignSoldier", "UnitDesignSoldier")));
            Army settlers = defense.Armies.Single();
            Assert.Same(settlers, armiesMap.GetValue(spawn));
            // Colonizing uses up the settler, so the army keeps only its three soldiers and the
            // empire has exactly one city.
            Assert.True(ArmyUnitTests.Post(playerController, new OrderColonize(empire.Index, settlers.GUID, "ArmyActionColonization")));
            City city = empire.GetAgency<DepartmentOfTheInterior>().Cities.Single();
            Assert.Equal(3, settlers.StandardUnits.Count);

            // The settlers still stand on the spawn tile, so a path of 1 to 2 steps gives a tile
            // next to it.
            WorldPosition beside = ArmyUnitTests.FindReachable(game, settlers, 1, 2);
            // The soldiers join the city's garrison (the emptied army goes), then leave it as a new army beside.
            Assert.True(ArmyUnitTests.Post(playerController, new OrderTransferUnits(empire.Index, settlers.GUID, city.GUID, settlers.StandardUnits.Select(unit => unit.GUID).ToArray())));
            // The transfer leaves the army with no units, and the emptied army is removed from the
            // empire's armies.
            Assert.Empty(defense.Armies);
            Assert.Equal(3, city.StandardUnits.Count);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderTransferGarrisonToNewArmy(empire.Index, city.GUID, city.StandardUnits.Select(unit => unit.GUID).ToArray(), beside, StaticString.Empty)));
            Army army = defense.Armies.Single();
            Assert.Empty(city.StandardUnits);
            Assert.Equal(3, army.StandardUnits.Count);
            Assert.Same(army, armiesMap.GetValue(beside));
            // Disbanding the unit at index 2 leaves two units, so the move below is made by a
            // smaller army.
            Assert.True(ArmyUnitTests.Post(playerController, new OrderDisbandUnits(empire.Index, new[] { army.StandardUnits[2].GUID })));
            Assert.Equal(2, army.StandardUnits.Count);
            // The spawn variable now holds the tile the new army stands on, so the checks below
            // look at the tile it leaves.
            spawn = beside;

            float maximumMovement = army.GetPropertyValue(SimulationProperties.MaximumMovement);
            // The path must be longer than one turn's movement. With a maximum movement of 4.0 the
            // target path is 5 to 7 steps long, so the army stops partway this turn.
            WorldPosition destination = ArmyUnitTests.FindReachable(game, army, (int)maximumMovement + 1, (int)maximumMovement + 3);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderGoTo(empire.Index, army.GUID, destination)));
            Assert.NotEqual(spawn, army.WorldPosition);
            Assert.NotEqual(destination, army.WorldPosition);
            Assert.True(army.GetPropertyValue(SimulationProperties.Movement) < maximumMovement);
            // Moving updates the grid map: the old tile is cleared and the army is stored on its
            // current tile.
            Assert.Null(armiesMap.GetValue(spawn));
            Assert.Same(army, armiesMap.GetValue(army.WorldPosition));

            // The rest of the path is walked when the turn ends, without another order.
            ArmyUnitTests.EndTurn(game);
            Assert.Equal(destination, army.WorldPosition);
            Assert.Same(army, armiesMap.GetValue(destination));
            EngineLoop.Reset();
        }

        /// <summary>
        /// A user-defined design is created and removed; a design edited to a new revision leaves its units
        /// outdated until they are retrofitted; wounded units are healed for money; a generated hero is assigned to an
        /// army (OrderChangeHeroAssignment) and unlocks a skill level with its skill points.
        /// </summary>
        [Fact]
        public void DesignsAreCreatedEditedAndRemovedUnitsRetrofittedAndHealedAndAHeroAssignedAndSkilled()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            DepartmentOfDefense defense = empire.GetAgency<DepartmentOfDefense>();
            // The setup matches the first test: the starting units go, and one army of two
            // soldiers is spawned.
            Assert.True(ArmyUnitTests.Post(playerController, new OrderDisbandUnits(empire.Index, defense.Armies.Single().StandardUnits.Select(unit => unit.GUID).ToArray())));
            Assert.True(ArmyUnitTests.Post(playerController, new OrderSpawnArmy(empire.Index, game.World.SpawnLocations[empire.Index], "UnitDesignSoldier", "UnitDesignSoldier")));
            Army army = defense.Armies.Single();

            UnitDesign soldier;
            Assert.True(defense.TryGetValue("UnitDesignSoldier", out soldier, false));
            // The clone is renamed and posted, so the stock soldier design object is never changed
            // by the creation.
            UnitDesign userDefined = (UnitDesign)soldier.Clone();
            userDefined.UserDefinedName = "Guard";
            Assert.True(ArmyUnitTests.Post(playerController, new OrderCreateUnitDesign(empire.Index, userDefined)));
            UnitDesign created = defense.UserDefinedUnitDesigns.Single();
            Assert.Equal("Guard", created.UserDefinedName);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderRemoveUnitDesign(empire.Index, created)));
            Assert.Empty(defense.UserDefinedUnitDesigns);

            // No edited revision exists yet, so the test expects the retrofit to be refused.
            Assert.False(ArmyUnitTests.Post(playerController, new OrderRetrofitUnit(empire.Index, army.StandardUnits[0].GUID)));
            Assert.True(ArmyUnitTests.Post(playerController, new OrderEditUnitDesign(empire.Index, soldier)));
            // The edit publishes a new revision of the same model. If the soldier design is at
            // revision 3, the design now offered for that model is at revision 4.
            Assert.Equal(soldier.ModelRevision + 1u, defense.GetAvailableUnitDesignsAsEnumerable().Single(design => design.Model == soldier.Model).ModelRevision);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderRetrofitUnit(empire.Index, army.StandardUnits[0].GUID)));
            Assert.Equal(soldier.ModelRevision + 1u, army.StandardUnits[0].UnitDesign.ModelRevision);
            // Only the retrofitted unit takes the new revision. The other unit still refers to the
            // old design object.
            Assert.Same(soldier, army.StandardUnits[1].UnitDesign);

            Unit wounded = army.StandardUnits[1];
            float maximumHealth = wounded.GetPropertyValue(SimulationProperties.MaximumHealth);
            wounded.SetPropertyBaseValue(SimulationProperties.Health, maximumHealth / 2f);
            // The refresh recomputes the unit's properties, so reading Health returns the halved
            // base value.
            wounded.Refresh(false);
            DepartmentOfTheTreasury treasury = empire.GetAgency<DepartmentOfTheTreasury>();
            float money;
            treasury.TryGetResourceStockValue(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, out money);
            float cost = treasury.GetUnitHealCost(new[] { wounded })[0].GetValue();
            // The transfer sets the stock to exactly the heal cost. With 150 money and a cost of
            // 40, 40 - 150 = -110 is transferred, which leaves 40. The heal then brings the stock
            // to 0.
            treasury.TryTransferResources(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, cost - money);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderHealUnits(empire.Index, new[] { wounded })));
            Assert.Equal(maximumHealth, wounded.GetPropertyValue(SimulationProperties.Health));
            treasury.TryGetResourceStockValue(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, out money);
            Assert.Equal(0f, money);

            DepartmentOfEducation education = empire.GetAgency<DepartmentOfEducation>();
            Assert.True(ArmyUnitTests.Post(playerController, new OrderGenerateHero(empire.Index)));
            // Single() relies on the generated hero being the empire's only hero.
            Unit hero = education.Heroes.Single();
            Assert.True(ArmyUnitTests.Post(playerController, new OrderChangeHeroAssignment(empire.Index, hero.GUID, army.GUID)));
            Assert.Same(hero, army.Hero);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderUnlockUnitSkillLevel(empire.Index, hero.GUID, "UnitSkillCommander", 0)));
            Assert.Equal(0, hero.GetSkillLevel("UnitSkillCommander"));
            // Unlocking level 0 spends the hero's points, and the test expects level 1 to be
            // refused afterwards.
            Assert.False(ArmyUnitTests.Post(playerController, new OrderUnlockUnitSkillLevel(empire.Index, hero.GUID, "UnitSkillCommander", 1)));
            EngineLoop.Reset();
        }

        /// <summary>
        /// Posts the order and runs frames until its ticket is raised; true when it was processed.
        /// </summary>
        internal static bool Post(PlayerController playerController, Order order)
        {
            Ticket ticket;
            playerController.PostOrder(order, out ticket);
            // At most 200 frames are run. If the ticket is still not raised, the method returns
            // false instead of waiting forever.
            for (int frame = 0; frame < 200 && !ticket.Raised; frame++)
            {
                EngineLoop.Update();
            }

            // A raised ticket whose response is anything other than Processed also counts as a
            // failure.
            return ticket.Raised && ticket.PostOrderResponse == PostOrderResponse.Processed;
        }

        /// <summary>
        /// Ends the human empire's turn as the end-turn button does and runs until the next turn's Turn_Main.
        /// </summary>
        internal static void EndTurn(global::Game game)
        {
            // The turn number at the start is kept so that arriving in the next turn's main state
            // can be told apart from still being in this one.
            int turn = game.Turn;
            IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
            // There are at most 5000 frames, and the method returns without an error if the next
            // turn is never reached.
            for (int frame = 0; frame < 5000; frame++)
            {
                EngineLoop.Update();
                IEndTurnControl control = endTurnService as IEndTurnControl;
                // The state is matched by its type name, the same name the tests pass to
                // StartNewGame.
                bool inMain = control.LastGameClientState != null && control.LastGameClientState.GetType().Name == "GameClientState_Turn_Main";
                if (inMain && game.Turn > turn)
                {
                    return;
                }

                if (inMain)
                {
                    // While the game is still in the current turn's main state, ending the turn is
                    // requested again on every such frame.
                    endTurnService.TryToEndTurn();
                }
            }
        }

        /// <summary>
        /// A tile whose path from the army is between the given lengths (and that the given test accepts).
        /// </summary>
        internal static WorldPosition FindReachable(global::Game game, Army army, int minimum, int maximum, System.Func<WorldPosition, bool> accept = null)
        {
            IPathfindingService pathfinding = game.GetService<IPathfindingService>();
            // The scan covers a square of plus or minus the maximum around the army, row by row,
            // and returns the first match. For example, an army at row 5, column 5 with a maximum
            // of 2 scans rows and columns 3 to 7.
            for (int row = army.WorldPosition.Row - maximum; row <= army.WorldPosition.Row + maximum; row++)
            {
                for (int column = army.WorldPosition.Column - maximum; column <= army.WorldPosition.Column + maximum; column++)
                {
                    WorldPosition candidate = new WorldPosition(row, column);
                    // The scan skips invalid positions, tiles past the map's rows or columns, and
                    // the army's own tile.
                    if (!candidate.IsValid || row >= game.World.WorldParameters.Rows || column >= game.World.WorldParameters.Columns || candidate == army.WorldPosition)
                    {
                        continue;
                    }

                    // IgnoreArmies keeps other armies from blocking or lengthening the path, so
                    // only the terrain decides its length.
                    PathfindingResult result = pathfinding.FindPath(army, army.WorldPosition, candidate, PathfindingManager.RequestMode.Default, null, PathfindingFlags.IgnoreArmies, null);
                    // Both bounds are inclusive, and the optional test is applied only once the
                    // length fits.
                    if (result != null && result.CompletPathLength >= minimum && result.CompletPathLength <= maximum && (accept == null || accept(candidate)))
                    {
                        return candidate;
                    }
                }
            }

            // Assert.Fail throws, so the return below only satisfies the compiler.
            Assert.Fail("No tile at " + minimum + ".." + maximum + " steps.");
            return WorldPosition.Invalid;
        }
    }
}
