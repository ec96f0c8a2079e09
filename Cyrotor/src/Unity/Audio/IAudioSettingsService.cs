using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Options;

namespace Cyrotor.Unity.Audio
{
    /// <summary>
    /// The sound settings that the options screen shows (kept in the registry under Settings/Audio).
    /// </summary>
    public interface IAudioSettingsService : IService
    {
        [OptionTypeSlider("MasterVolume", 0f, 1f, 0.05f, Priority = 0)]
        float MasterVolume { get; set; }

        [OptionTypeSlider("MusicVolume", 0f, 1f, 0.05f, Priority = 1)]
        float MusicVolume { get; set; }

        [OptionTypeSlider("SoundVolume", 0f, 1f, 0.05f, Priority = 2)]
        float SoundVolume { get; set; }
    }
}
