using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Options;
using Cyrotor.Unity.Video;
using Cyrotor.Unity.View;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs of the sound, video and options layers in a started program.
    /// </summary>
    [Collection("Engine")]
    public class AudioVideoTests
    {
        /// <summary>
        /// V1: in a started game the faction theme of the player's empire plays over the menu music (faded out), with
        /// the ambiance music and ambiance of the season; a season change swaps the ambiance; a screen with the menu
        /// layer sets it on the layered events and lowers the ambiances; the music volume setting reaches its category.
        /// </summary>
        [Fact]
        public void Audio_TheGameStartsTheFactionThemeAndTheSeasonAmbianceWhichFollowTheSeasonTheMenuLayerAndTheVolume()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            Cyrotor.Unity.Audio.AudioManager audio = (Cyrotor.Unity.Audio.AudioManager)Services.GetService<IAudioLayeredMusicService>();
            EngineLoop.Run(60);
            Assert.Equal(0f, AudioVideoTests.Playing(audio, "music/Menu").GetParameter("Volume"));
            Assert.Equal(1f, AudioVideoTests.Playing(audio, "music/Faction/Highlanders").GetParameter("Volume"));
            Assert.Equal(0f, AudioVideoTests.Playing(audio, "music/Ambiance/Summer").GetParameter("Volume"));
            Assert.NotNull(AudioVideoTests.Playing(audio, "ambiance/Environement/Summer"));

            ISeasonService seasonService = game.Services.GetService<ISeasonService>();
            seasonService.ForceCurrentSeason(seasonService.GetSeasonByName("Winter"));
            for (int frame = 0; frame < 100 && AudioVideoTests.Playing(audio, "ambiance/Environement/Winter") == null; frame++)
            {
                EngineLoop.Update();
            }

            Assert.NotNull(AudioVideoTests.Playing(audio, "music/Ambiance/Winter"));
            Assert.Null(AudioVideoTests.Playing(audio, "ambiance/Environement/Summer"));

            Services.GetService<Cyrotor.Unity.Gui.IGuiService>().GetGuiPanel<GamePauseScreen>().Show();
            EngineLoop.Run(10);
            Assert.Equal(1f, AudioVideoTests.Playing(audio, "music/Faction/Highlanders").GetParameter("Menu"));
            Assert.True(audio.EventSystem.GetCategoryVolume("ambiance/Environement") < 1f);

            ((IAudioSettingsService)audio).MusicVolume = 0.5f;
            Assert.Equal(0.5f, audio.EventSystem.GetCategoryVolume("music"));
            Assert.Equal(0.5f, Cyrotor.Unity.Framework.Application.Registry.GetValue<float>("Settings/Audio/MusicVolume"));
            ((IAudioSettingsService)audio).MusicVolume = 1f;
            EngineLoop.Reset();
        }

        [Fact]
        public void Video_ChangingTheQualityRaisesTheChangeAndCapsTheCameraEffects()
        {
            AudioVideoTests.Start();
            VideoManager video = (VideoManager)Services.GetService<IVideoSettingsService>();
            ((IAdvancedVideoSettingsService)video).PostProcessingQualityLevel = "High";
            video.QualityLevelIndex = 5;
            int raised = -1;
            video.QualityChange += (sender, args) => raised = args.QualityLevelIndex;

            video.QualityLevel = "Simple";

            Camera camera = Services.GetService<ICameraService>().Camera;
            Assert.Equal(2, raised);
            Assert.Equal(2, Cyrotor.Unity.Framework.Application.Registry.GetValue<int>("Settings/Video/QualityLevelIndex"));
            Assert.Equal(SSAOEffect.SSAOSamples.Low, camera.GetComponent<SSAOEffect>().m_SampleCount);
            Assert.True(camera.GetComponent<SSAOEffect>().enabled);
            Assert.False(camera.GetComponent<DepthOfFieldScatter>().enabled);
            EngineLoop.Reset();
        }

        [Fact]
        public void Options_ALatentOptionReadOffAServiceIsStoredInTheRegistryOnCommitAndRestored()
        {
            AudioVideoTests.Start();
            IAdvancedVideoSettingsService advanced = Services.GetService<IAdvancedVideoSettingsService>();
            Option[] options = Option.GetOptions(advanced, typeof(IAdvancedVideoSettingsService), true, true);
            Assert.Equal(new[] { "PostProcessingQualityLevel", "ActivateDepthOfField" }, options.Select(option => option.PropertyName));
            Option depthOfField = options[1];
            bool before = advanced.ActivateDepthOfField;

            depthOfField.Store();
            depthOfField.Value = !before;
            Assert.Equal(before, advanced.ActivateDepthOfField);
            Assert.Equal(!before, depthOfField.GetValue<bool>());
            Assert.True(depthOfField.Commit());

            Assert.Equal(!before, advanced.ActivateDepthOfField);
            Assert.Equal(!before, Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>("Settings/Video/Advanced/ActivateDepthOfField"));
            depthOfField.Restore();
            Assert.Equal(before, advanced.ActivateDepthOfField);
            EngineLoop.Reset();
        }

        private static FMOD.Event Playing(Cyrotor.Unity.Audio.AudioManager audio, string name)
        {
            return audio.EventSystem.Events.SingleOrDefault(soundEvent => soundEvent.Name == name && soundEvent.IsPlaying);
        }

        private static void Start()
        {
            EngineLoop.Reset();
            new GameObject("Bootloader").AddComponent<global::Bootloader>();
            EngineLoop.Run(30);
        }
    }
}
