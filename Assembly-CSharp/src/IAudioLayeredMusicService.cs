/*
 * Adds ambiance music play and stop calls to the library's layered music service.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using UnityEngine;

public interface IAudioLayeredMusicService : IService, Cyrotor.Unity.Audio.IAudioLayeredMusicService
{
    void PlayAmbianceMusic();

    void StopAmbianceMusic();
}
