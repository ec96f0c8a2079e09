using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// GUI jobs in a game started as the Player starts it: panels shown as the game shows them, controls clicked as
    /// the scene wires them, the orders they post processed in the game.
    /// </summary>
    [Collection("Engine")]
    public class GuiGameTests
    {
        /// <summary>
        /// G3: the starting settler army's panel, shown as the world screen shows it for the army cursor, lists its unit;
        /// the colonization action is offered and its button founds the city.
        /// </summary>
        [Fact]
        public void G3_TheArmyPanelListsTheSettlerAndItsColonizeButtonFoundsACity()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            global::Empire empire = (global::Empire)game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController.Empire;
            Army army = empire.GetAgency<DepartmentOfDefense>().Armies.Single();
            Cyrotor.Unity.Gui.IGuiService guiService = Services.GetService<Cyrotor.Unity.Gui.IGuiService>();
            MetaPanelArmy panel = guiService.GetGuiPanel<MetaPanelArmy>();
            panel.Bind(army);
            panel.Show(army);
            EngineLoop.Run(5);

            Assert.True(panel.IsVisible);
            Assert.Same(army, panel.ArmyContentPanel.Army);
            Assert.Same(army.StandardUnits.Single(), panel.ArmyContentPanel.UnitsTable.GetComponentsInChildren<UnitGuiItem>(false).Single().GuiUnit.Unit);
            ArmyActionButton colonize = panel.ArmyControlPanel.ActionsTable.GetComponentsInChildren<ArmyActionButton>(false).Single(button => button.ArmyAction.Name == "ArmyActionColonization");
            Assert.True(colonize.ActionButton.AgeTransform.Enable);
            colonize.ActionButton.Click();
            for (int frame = 0; frame < 200 && empire.GetAgency<DepartmentOfTheInterior>().Cities.Count == 0; frame++)
            {
                EngineLoop.Update();
            }

            Assert.Equal(army.WorldPosition, empire.GetAgency<DepartmentOfTheInterior>().Cities.Single().WorldPosition);
            EngineLoop.Reset();
        }
    }
}
