using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Options;
using Cyrotor.Unity.Video;
using Cyrotor.Unity.View;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The sound, video and options layers in a started game.
    /// </summary>
    [Collection("Engine")]
    public class AudioVideoTests
    {
        /// <summary>
        /// At the out-game view the menu music plays, faded in, with its Menu layer on.
        /// </summary>
        [Fact]
        public void Audio_TheOutGameViewPlaysTheMenuMusic()
        {
            EngineLoop.Reset();
            new GameObject("Bootloader").AddComponent<global::Bootloader>();
            EngineLoop.Run(90);
            Assert.IsType<OutGameView>(Services.GetService<IViewService>().CurrentView);
            FMOD.Event menu = AudioVideoTests.Playing((Cyrotor.Unity.Audio.AudioManager)Services.GetService<IAudioLayeredMusicService>(), "music/Menu");
            Assert.Equal(1f, menu.GetParameter("Volume"));
            Assert.Equal(1f, menu.GetParameter("Menu"));
            EngineLoop.Reset();
        }

        /// <summary>
        /// In a started game the faction theme of the player's empire plays over the menu music (faded out), with
        /// the ambiance music and ambiance of the season (led by the share of its biomes on screen); a season change
        /// swaps the ambiance; a screen with the menu layer sets it on the layered events and lowers the ambiances; the
        /// music volume setting reaches its category.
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
            Assert.Equal(1f, AudioVideoTests.Playing(audio, "ambiance/Environement/Summer").GetParameter("ScreenOccupation"));
            Assert.InRange(AudioVideoTests.Playing(audio, "ambiance/Environement/Summer").GetParameter("Panoramic"), -1f, 1f);
            WorldViewCameraController camera = (WorldViewCameraController)Services.GetService<IViewService>().FindByType(typeof(WorldView)).CameraController;
            float low = camera.Elevation;
            Input.HeldKeys.Add(KeyCode.PageUp);
            EngineLoop.Run(30);
            Input.HeldKeys.Remove(KeyCode.PageUp);
            Assert.True(camera.Elevation > low);
            Assert.Equal(camera.Elevation, AudioVideoTests.Playing(audio, "ambiance/Environement/Summer").GetParameter("Elevation"));

            ISeasonService seasonService = game.Services.GetService<ISeasonService>();
            seasonService.ForceCurrentSeason(seasonService.GetSeasonByName("Winter"));
            for (int frame = 0; frame < 100 && AudioVideoTests.Playing(audio, "ambiance/Environement/Winter") == null; frame++)
            {
                EngineLoop.Update();
            }

            Assert.NotNull(AudioVideoTests.Playing(audio, "music/Ambiance/Winter"));
            Assert.Null(AudioVideoTests.Playing(audio, "ambiance/Environement/Summer"));

            Services.GetService<IGuiService>().GetGuiPanel<GamePauseScreen>().Show();
            EngineLoop.Run(10);
            Assert.Equal(1f, AudioVideoTests.Playing(audio, "music/Faction/Highlanders").GetParameter("Menu"));
            Assert.True(audio.EventSystem.GetCategoryVolume("ambiance/Environement") < 1f);

            ((IAudioSettingsService)audio).MusicVolume = 0.5f;
            Assert.Equal(0.5f, audio.EventSystem.GetCategoryVolume("music"));
            Assert.Equal(0.5f, Cyrotor.Unity.Framework.Application.Registry.GetValue<float>("Settings/Audio/MusicVolume"));
            ((IAudioSettingsService)audio).MusicVolume = 1f;
            EngineLoop.Reset();
        }

        /// <summary>
        /// The player's army attacks; once the battle is pending its world encounter becomes the cursor's (as the
        /// world encounter sets it), and the battle music plays over the faction theme with its Fight layer on while the
        /// rounds are fought; once the battle has ended it fades out and stops, and the faction theme is back.
        /// </summary>
        [Fact]
        public void Audio_TheBattleMusicPlaysDuringTheEncounterUnderTheCursor()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            Cyrotor.Unity.Audio.AudioManager audio = (Cyrotor.Unity.Audio.AudioManager)Services.GetService<IAudioLayeredMusicService>();
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            Army[] armies = EncounterTests.SpawnArmiesBeside(game, playerController);
            List<float> fight = new List<float>();
            float faction = 1f;
            game.GetService<IEncounterRepositoryService>().EncounterRepositoryChange += (sender, e) =>
            {
                Encounter encounter;
                if (game.GetService<IEncounterRepositoryService>().TryGetValue(e.EncounterGUID, out encounter))
                {
                    encounter.EncounterStateChange += (s, args) =>
                    {
                        if (args.EncounterState == EncounterState.BattleIsPending)
                        {
                            GameObject worldEncounter;
                            Assert.True(((WorldView)Services.GetService<IViewService>().CurrentView).CurrentWorldViewTechnique.GetService<IWorldEntityFactoryService>().TryGetValue(encounter.GUID, out worldEncounter));
                            Services.GetService<ICursorService>().ChangeCursor(typeof(EncounterWorldCursor), null, worldEncounter.GetComponent<WorldEncounter>());
                        }
                    };
                    encounter.RoundUpdate += (s, args) =>
                    {
                        fight.Add(AudioVideoTests.Playing(audio, "music/Battle").GetParameter("Fight"));
                        faction = AudioVideoTests.Playing(audio, "music/Faction/Highlanders").GetParameter("Volume");
                    };
                }
            };

            EncounterTests.Fight(game, playerController, new OrderAttack(armies[0].Empire.Index, armies[0].GUID, armies[1].GUID));
            Assert.NotEmpty(fight);
            Assert.All(fight, value => Assert.Equal(1f, value));
            Assert.True(faction < 1f);
            EngineLoop.Run(90);
            Assert.Null(AudioVideoTests.Playing(audio, "music/Battle"));
            Assert.Equal(1f, AudioVideoTests.Playing(audio, "music/Faction/Highlanders").GetParameter("Volume"));
            EngineLoop.Reset();
        }

        /// <summary>
        /// In a game, the advanced options and the quality level are kept under Settings/Video/...; a lower quality
        /// raises the change, caps the post-processing level and switches the world view camera's effects.
        /// </summary>
        [Fact]
        public void Video_ChangingTheQualityRaisesTheChangeAndCapsTheWorldViewCameraEffects()
        {
            EngineLoop.Reset();
            TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            VideoManager video = (VideoManager)Services.GetService<IVideoSettingsService>();
            IAdvancedVideoSettingsService advanced = (IAdvancedVideoSettingsService)video;
            video.QualityLevelIndex = 5;
            advanced.PostProcessingQualityLevel = "Medium";
            advanced.ActivateDepthOfField = false;
            advanced.ActivateDepthOfField = true;
            Camera camera = Services.GetService<IViewService>().FindByType(typeof(WorldView)).CameraController.Camera;
            Assert.Same(Services.GetService<ICameraService>().Camera, camera);
            Assert.Equal(SSAOEffect.SSAOSamples.Medium, camera.GetComponent<SSAOEffect>().m_SampleCount);
            Assert.True(camera.GetComponent<DepthOfFieldScatter>().enabled);
            int raised = -1;
            video.QualityChange += (sender, args) => raised = args.QualityLevelIndex;

            video.QualityLevel = "Simple";

            Registry registry = Cyrotor.Unity.Framework.Application.Registry;
            Assert.Equal(2, raised);
            Assert.Equal(2, registry.GetValue<int>("Settings/Video/QualityLevelIndex"));
            Assert.Equal("Medium", registry.GetValue<string>("Settings/Video/Advanced/PostProcessingQualityLevel"));
            Assert.True(registry.GetValue<bool>("Settings/Video/Advanced/ActivateDepthOfField"));
            Assert.Equal(SSAOEffect.SSAOSamples.Low, camera.GetComponent<SSAOEffect>().m_SampleCount);
            Assert.True(camera.GetComponent<SSAOEffect>().enabled);
            Assert.False(camera.GetComponent<DepthOfFieldScatter>().enabled);
            advanced.PostProcessingQualityLevel = "High";
            video.QualityLevelIndex = 5;
            EngineLoop.Reset();
        }

        /// <summary>
        /// In a game, a settings group (as the new-game screen shows it) of the world generator's and the game's
        /// options keeps the items chosen on its rows under Settings/WorldGenerator/&lt;name&gt; and
        /// Settings/Game/&lt;name&gt;; the next new game's world has the chosen size. The options screen shows the current
        /// tab's rows alone: the UI tab HighDefinitionUI, and Audio's rows come back with its tab.
        /// </summary>
        [Fact]
        public void Options_TheSettingsGroupsKeepTheChosenItemsInTheRegistryAndANewGameUsesThem()
        {
            EngineLoop.Reset();
            TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            OptionsModalPanel optionsPanel = Services.GetService<Cyrotor.Unity.Gui.IGuiService>().GetGuiPanel<OptionsModalPanel>();
            optionsPanel.Show();
            EngineLoop.Run(2);
            System.Func<string[]> shown = () => optionsPanel.TabPanelsContainer.GetComponentsInChildren<OptionAttributeItem>(true)
                .Where(row => row.GetComponent<AgeTransform>().Visible && row.transform.parent.parent.GetComponent<AgeTransform>().Visible).Select(row => row.Option.PropertyName).ToArray();
            string[] audioRows = new[] { "MasterVolume", "MusicVolume", "SoundVolume" };
            Assert.Equal(audioRows, shown());
            foreach (string category in new[] { "UI", "Audio" })
            {
                GuiTests.ClickOptionsTab(optionsPanel, category);
                Assert.Equal(category == "UI" ? new[] { "HighDefinitionUI" } : audioRows, shown());
            }

            optionsPanel.Hide(true);
            MenuSettingsGroup group = new GameObject("SettingsGroup").AddComponent<MenuSettingsGroup>();
            GuiScene.Fill(group, group.transform, group.transform, 0);
            MenuSetting setting = new GameObject("SettingPrefab").AddComponent<MenuSetting>();
            GuiScene.Fill(setting, setting.transform, setting.transform, 0);
            group.SettingPrefab = setting.transform;
            List<OptionDefinition> options = new List<OptionDefinition>(Databases.GetDatabase<WorldGeneratorOptionDefinition>(false));
            options.AddRange(Databases.GetDatabase<GameOptionDefinition>(false));
            group.SetupAdvancedOptions(options, null, null);

            MenuSetting[] rows = group.SettingsTable.GetComponentsInChildren<MenuSetting>();
            rows.Single(row => row.OptionDefinition.Name == "WorldSize").DropList.Select(1);
            rows.Single(row => row.OptionDefinition.Name == "TimedEncounter").DropList.Select(1);
            Registry registry = Cyrotor.Unity.Framework.Application.Registry;
            Assert.Equal("Normal", registry.GetValue<string>("Settings/WorldGenerator/WorldSize"));
            Assert.True(registry.GetValue<bool>("Settings/Game/TimedEncounter"));

            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            registry.SetValue<string>("Settings/WorldGenerator/WorldSize", "Small");
            registry.SetValue<string>("Settings/Game/TimedEncounter", "False");
            Assert.Equal(40, game.World.WorldParameters.Columns);
            EngineLoop.Reset();
        }

        /// <summary>
        /// In a game, the effect service (the world view's fallback FxManager, as an alteration adds it) plays an
        /// effect with its sound event at the emitter, gives a stopped instance again, keeps a looping one playing until
        /// it is stopped, and destroys an instance left idle longer than its time.
        /// </summary>
        [Fact]
        public void Fx_TheEffectServicePlaysPoolsStopsAndDestroysIdleEffects()
        {
            EngineLoop.Reset();
            TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            Cyrotor.Unity.Audio.AudioManager audio = (Cyrotor.Unity.Audio.AudioManager)Services.GetService<IAudioEventService>();
            IFxService fxService = ((WorldView)Services.GetService<IViewService>().FindByType(typeof(WorldView))).CurrentWorldViewTechnique.GetService<IFxService>();
            AudioEmitter emitter = new GameObject("Emitter").AddComponent<AudioEmitter>();
            EngineLoop.Run(2);

            ulong hit = fxService.Get("FxHit", emitter);
            fxService.Play(hit);
            Assert.False(fxService.IsLooping(hit));
            Assert.NotNull(AudioVideoTests.Playing(audio, "sfx/Fx/Hit"));
            fxService.Stop(hit);
            Assert.Equal(hit + 1, fxService.Get("FxHit", emitter));

            ulong fire = fxService.Get("FxFire", emitter);
            fxService.Play(fire);
            EngineLoop.Run(5);
            Assert.True(fxService.IsLooping(fire));
            FMOD.Event fireEvent = AudioVideoTests.Playing(audio, "sfx/Fx/Fire");
            Assert.True(fireEvent.Looping);
            fxService.Stop(fire);
            Assert.False(fireEvent.IsPlaying);
            ulong pooled = fxService.Get("FxFire", emitter);
            Assert.Equal(fire + 1, pooled);
            fxService.SetSoundEventName(pooled, "sfx/Fx/Hit");
            fxService.Stop(pooled);
            ulong again = fxService.Get("FxFire", emitter);
            fxService.Play(again);
            Assert.NotNull(AudioVideoTests.Playing(audio, "sfx/Fx/Hit"));
            fxService.Stop(again);

            EngineLoop.Run(31 * 30);
            fxService.Play(fxService.Get("FxFire", emitter));
            Assert.NotNull(AudioVideoTests.Playing(audio, "sfx/Fx/Fire"));
            EngineLoop.Reset();
        }

        private static FMOD.Event Playing(Cyrotor.Unity.Audio.AudioManager audio, string name)
        {
            return audio.EventSystem.Events.SingleOrDefault(soundEvent => soundEvent.Name == name && soundEvent.IsPlaying);
        }
    }
}
