extern alias player;
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class SaveTests
    {
        /// <summary>
        /// S6: a new game started as the Player does writes its autosave at the end of a turn (the game, its empires and
        /// the world); a game started from that file (--load) resumes at the saved turn with the saved empires.
        /// </summary>
        [Fact]
        public void TheAutosaveIsWrittenAndAGameLoadsFromIt()
        {
            EngineLoop.Reset();
            string autosave = Path.Combine(Cyrotor.Unity.Framework.Application.GameSaveDirectory, "%AutoSaveFileName.zip");
            string copy = Path.Combine(Path.GetTempPath(), "SaveTests-" + Guid.NewGuid().ToString("N") + ".zip");
            File.Delete(autosave);
            List<string> saved = new List<string>();
            int savedTurn = -1;
            SaveTests.Start(null);
            new GameObject("TurnLimit").AddComponent<player::Player.TurnLimit>().Turns = 2;
            IGameSerializationService serialization = null;
            for (int frame = 0; frame < 20000 && (serialization == null || serialization.GameSaveDescriptor == null); frame++)
            {
                EngineLoop.Update();
                global::Game game = SaveTests.Game();
                if (serialization == null && game != null && game.Empires.Length > 0)
                {
                    game.Empires[0].SetPropertyBaseValue("EmpireMoneyStock", 42f);
                    serialization = Services.GetService<IGameSerializationService>();
                    serialization.GameSaving += (sender, e) =>
                    {
                        savedTurn = game.Turn;
                        saved.AddRange(SaveTests.Describe(game));
                    };
                }
            }

            Assert.True(File.Exists(autosave));
            Assert.Equal(1, savedTurn);
            Assert.Equal(savedTurn, serialization.GameSaveDescriptor.Turn);
            File.Copy(autosave, copy);

            EngineLoop.Reset();
            SaveTests.Start(copy);
            for (int frame = 0; frame < 20000; frame++)
            {
                EngineLoop.Update();
                IEndTurnControl endTurnControl = Services.GetService<IEndTurnService>() as IEndTurnControl;
                if (endTurnControl != null && endTurnControl.LastGameClientState is GameClientState_Turn_Main)
                {
                    break;
                }
            }

            global::Game loaded = SaveTests.Game();
            Assert.Equal(savedTurn, loaded.Turn);
            Assert.Equal(saved, SaveTests.Describe(loaded));
            // The stock set in the first game is not a new game's: the loaded game read it from the save.
            Assert.NotEqual("Empire#0 FactionHighlanders EmpireMoneyStock=0", saved[0]);
            EngineLoop.Reset();
            File.Delete(copy);
        }

        private static void Start(string gameSaveFileName)
        {
            new GameObject("Bootloader").AddComponent<global::Bootloader>();
            new GameObject("Lobby").AddComponent<player::Player.LobbyOptions>().GameSaveFileName = gameSaveFileName;
        }

        private static global::Game Game()
        {
            IGameService gameService = Services.GetService<IGameService>();
            return (gameService == null) ? null : gameService.Game as global::Game;
        }

        private static List<string> Describe(global::Game game)
        {
            List<string> empires = new List<string>();
            foreach (global::Empire empire in game.Empires)
            {
                empires.Add(string.Format("{0} {1} EmpireMoneyStock={2}", empire.Name, empire.Faction.Name, empire.GetPropertyBaseValue("EmpireMoneyStock")));
            }

            return empires;
        }
    }
}
