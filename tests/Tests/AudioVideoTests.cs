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
        [Fact]
        public void Audio_TheStartPlaysTheMenuMusicAndAMusicOfBetterPriorityFadesItOut()
        {
            AudioVideoTests.Start();
            Cyrotor.Unity.Audio.IAudioLayeredMusicService musicService = Services.GetService<Cyrotor.Unity.Audio.IAudioLayeredMusicService>();
            Assert.True(musicService.IsMusicPlaying("MenuMusic"));
            FMOD.Event menu = ((Cyrotor.Unity.Audio.AudioManager)musicService).EventSystem.Events.Single(soundEvent => soundEvent.Name == "music/Menu");
            Assert.True(menu.Looping && menu.IsPlaying);
            Assert.Equal(1f, menu.GetParameter("Menu"));
            Assert.Equal(1f, menu.GetParameter("Volume"));

            LayeredEvent theme = musicService.PlayLayeredMusic("FactionMusicHighlanders", "FactionMusicHighlanders", 5);
            EngineLoop.Run(90);

            Assert.Equal(0f, menu.GetParameter("Volume"));
            Assert.Equal(1f, theme.GetLayerValue("Volume"));
            musicService.StopMusic("MenuMusic");
            Assert.False(musicService.IsMusicPlaying("MenuMusic"));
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

        private static void Start()
        {
            EngineLoop.Reset();
            new GameObject("Bootloader").AddComponent<global::Bootloader>();
            EngineLoop.Run(30);
        }
    }
}
