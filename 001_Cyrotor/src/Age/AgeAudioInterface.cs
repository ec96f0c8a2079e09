// The sound middleware of the GUI toolkit stands in here: the engine stand-in has no audio device, so a sound
// played is only kept as the last one played (the audio framework is a later part).
namespace AgeAudio
{
    /// <summary>
    /// Plays the GUI's sounds by name.
    /// </summary>
    public static class AgeAudioInterface
    {
        public static string LastSound { get; private set; }

        public static void PlaySound(string sound)
        {
            AgeAudioInterface.LastSound = sound;
        }
    }
}
