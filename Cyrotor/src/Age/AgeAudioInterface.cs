using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;

namespace AgeAudio
{
    /// <summary>
    /// Plays the GUI's sounds by name, as 2D events of the audio event service (none plays before it is there).
    /// </summary>
    public static class AgeAudioInterface
    {
        public static string LastSound { get; private set; }

        public static void PlaySound(string sound)
        {
            AgeAudioInterface.LastSound = sound;
            IAudioEventService audioEventService = Services.GetService<IAudioEventService>();
            if (audioEventService != null)
            {
                audioEventService.Play2DEvent(sound);
            }
        }
    }
}
