using Cyrotor.Unity.Framework;
using UnityEngine;

namespace Cyrotor.Unity.Audio
{
    /// <summary>
    /// Plays sound events: 2D ones (the interface's sounds) and ones placed in the world (the emitters').
    /// </summary>
    public interface IAudioEventService : IService
    {
        FMOD.Event Play2DEvent(string eventName);

        /// <summary>
        /// Plays an event at a position; a persistent one loops until it is stopped, another plays once.
        /// </summary>
        FMOD.Event PlayEvent(string eventName, Vector3 position, bool persistent);

        void StopEvent(FMOD.Event soundEvent, bool immediate);

        bool IsEventPlaying(FMOD.Event soundEvent);
    }
}
