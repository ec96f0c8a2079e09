using System.Collections;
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
    /// Jobs W6 (cursors) and W7 (camera) in a game started as the Player starts it. No mouse is attached: a click is
    /// handed to the cursor service as the current cursor's LateUpdate hands it on, in a frame (an exception that a
    /// listener of the cursor change throws is logged by the engine and the frame goes on), and the tile under the
    /// mouse is set as the camera's pick sets it.
    /// </summary>
    [Collection("Engine")]
    public class CursorTests
    {
        /// <summary>
        /// W6: the colonization placement cursor settles a settler army where it stands (OrderColonize); a click on the new
        /// city's district gives the district cursor; a click on the army gives the army cursor, which shows the path to
        /// the highlighted tile and sends the army there on a right click (OrderGoTo).
        /// </summary>
        [Fact]
        public void W6_ThePlacementCursorSettlesACityTheDistrictCursorSelectsItAndTheArmyCursorMovesTheArmy()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            WorldPosition spawn = game.World.SpawnLocations[empire.Index];
            Assert.True(ArmyUnitTests.Post(playerController, new OrderSpawnArmy(empire.Index, spawn, "UnitDesignSettler", "UnitDesignSoldier")));
            Army army = empire.GetAgency<DepartmentOfDefense>().Armies.Single();
            WorldView worldView = (WorldView)Services.GetService<Cyrotor.Unity.View.IViewService>().CurrentView;
            IWorldEntityFactoryService worldEntityFactory = worldView.CurrentWorldViewTechnique.GetService<IWorldEntityFactoryService>();
            CursorManager cursorManager = (CursorManager)Services.GetService<ICursorService>();
            Assert.IsType<WorldCursor>(cursorManager.CurrentCursor);

            ArmyAction colonization = Databases.GetDatabase<ArmyAction>(false).GetValue("ArmyActionColonization");
            cursorManager.ChangeCursor(typeof(ArmyActionColonizationWorldPlacementCursor), army, colonization);
            WorldCursor.HighlightedWorldPosition = spawn;
            CursorTests.Click(cursorManager, MouseButton.Left);
            Assert.IsType<WorldCursor>(cursorManager.CurrentCursor);
            for (int frame = 0; frame < 100 && empire.GetAgency<DepartmentOfTheInterior>().Cities.Count == 0; frame++)
            {
                EngineLoop.Update();
            }

            City city = empire.GetAgency<DepartmentOfTheInterior>().Cities.Single();
            Assert.Equal(spawn, city.WorldPosition);
            Assert.Single(army.StandardUnits);

            GameObject entity;
            EngineLoop.Update();
            Assert.True(worldEntityFactory.TryGetValue(city.Districts[0].GUID, out entity));
            CursorTests.Click(cursorManager, MouseButton.Left, entity.GetComponent<WorldDistrict>().CursorTarget);
            Assert.Same(city, Assert.IsType<DistrictWorldCursor>(cursorManager.CurrentCursor).City);

            Assert.True(worldEntityFactory.TryGetValue(army.GUID, out entity));
            CursorTests.Click(cursorManager, MouseButton.Left, entity.GetComponent<WorldArmy>().CursorTarget);
            Assert.Same(army, Assert.IsType<ArmyWorldCursor>(cursorManager.CurrentCursor).Army);

            WorldPosition destination = ArmyUnitTests.FindReachable(game, army, 2, 2);
            WorldCursor.HighlightedWorldPosition = destination;
            EngineLoop.Update();
            Assert.NotEmpty(worldView.GetComponentsInChildren<Transform>(true).Where(point => point.name.EndsWith("Point(Clone)") && point.gameObject.activeSelf));
            CursorTests.Click(cursorManager, MouseButton.Right);
            for (int frame = 0; frame < 100 && army.WorldPosition != destination; frame++)
            {
                EngineLoop.Update();
            }

            Assert.Equal(destination, army.WorldPosition);
            EngineLoop.Reset();
        }

        /// <summary>
        /// A click of the button over the targets, in the next frame.
        /// </summary>
        private static void Click(CursorManager cursorManager, MouseButton mouseButton, params Cyrotor.Unity.View.CursorTarget[] cursorTargets)
        {
            cursorManager.StartCoroutine(CursorTests.ClickInAFrame(cursorManager, mouseButton, cursorTargets));
            EngineLoop.Update();
        }

        private static IEnumerator ClickInAFrame(CursorManager cursorManager, MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
        {
            yield return null;
            cursorManager.Click(mouseButton, cursorTargets);
        }
    }
}
