using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Options;

namespace Cyrotor.Unity.Video
{
    /// <summary>
    /// The display settings that the options screen shows (kept in the registry under Settings/Video).
    /// </summary>
    public interface IVideoSettingsService : IService
    {
        [OptionTypeDropList("QualityLevel", new string[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }, Priority = 0, Latent = true)]
        string QualityLevel { get; set; }

        [OptionTypeToggle("FullScreen", Priority = 1, Latent = true)]
        bool FullScreen { get; set; }

        /// <summary>
        /// Applies the display settings to the window.
        /// </summary>
        void ChangeDisplaySettings();
    }
}
