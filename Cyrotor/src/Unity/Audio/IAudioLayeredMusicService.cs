using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Audio
{
    /// <summary>
    /// Plays the layered music by name; of the music playing, the one of the lowest priority number is heard.
    /// </summary>
    public interface IAudioLayeredMusicService : IService
    {
        LayeredEvent PlayLayeredMusic(string definitionName, string name, int priority);

        bool IsMusicPlaying(string name);

        void StopMusic(string name);
    }
}
