extern alias player;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class SeasonTests
    {
        /// <summary>
        /// A new game started as the Player does: the season manager's OrderChangeSeason is preprocessed by the server
        /// and processed by the client, which applies the season to the empires; Summer lasts the turns its duration
        /// curve gives (SeasonDefinition.xml, AnimationCurve.xml), then Winter takes its place.
        /// </summary>
        [Fact]
        public void TheSeasonOrderIsProcessedAndTheSeasonChangesWhenItsTurnsHavePassed()
        {
            EngineLoop.Reset();
            new GameObject("Bootloader").AddComponent<global::Bootloader>();
            new GameObject("Lobby").AddComponent<player::Player.LobbyOptions>();
            new GameObject("TurnLimit").AddComponent<player::Player.TurnLimit>().Turns = 20;
            List<string> changes = new List<string>();
            global::Game game = null;
            SeasonManager seasonManager = null;
            for (int frame = 0; frame < 2000 && changes.Count < 2 && !EngineLoop.IsQuitting; frame++)
            {
                EngineLoop.Update();
                IGameService gameService = Services.GetService<IGameService>();
                game = (gameService == null) ? null : gameService.Game as global::Game;
                if (seasonManager == null && game != null && game.GetService<ISeasonService>() != null)
                {
                    seasonManager = game.GetService<ISeasonService>() as SeasonManager;
                    seasonManager.SeasonChange += (sender, e) => changes.Add(SeasonTests.Describe(game, e));
                }
            }

            // A season lasts the curve's value at its start turn (Summer at turn 0); the next starts a turn after that.
            Cyrotor.Unity.Framework.AnimationCurve curve = Databases.GetDatabase<Cyrotor.Unity.Framework.AnimationCurve>().GetValue("SeasonDuration");
            int duration = (int)curve.Curve.Evaluate(0f);
            int winterDuration = (int)curve.Curve.Evaluate(duration + 1);
            Assert.Equal(new[]
            {
                string.Format(">Summer on turn 0: turns 0-{0} ({1}), empire 0 has SeasonSummer", duration + 1, duration),
                string.Format("Summer>Winter on turn {0}: turns {0}-{1} ({2}), empire 0 has SeasonWinter", duration + 1, duration + 1 + winterDuration + 1, winterDuration),
            }, changes);
            Assert.Equal("Winter", ((ISeasonService)seasonManager).GetCurrentSeason().SeasonDefinition.SeasonName);
            EngineLoop.Reset();
        }

        private static string Describe(global::Game game, SeasonChangeEventArgs e)
        {
            IEnumerable<string> seasons = game.Empires[0].GetDescriptors().Select(descriptor => (string)descriptor.Name).Where(name => name.StartsWith("Season"));
            return string.Format("{0}>{1} on turn {2}: turns {3}-{4} ({5}), empire 0 has {6}", (e.OldSeason == null) ? string.Empty : e.OldSeason.SeasonDefinition.Name, e.NewSeason.SeasonDefinition.Name, game.Turn, e.NewSeason.StartTurn, e.NewSeason.EndTurn, e.NewSeason.CurrentDuration, string.Join(",", seasons));
        }
    }
}
