using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Scene;
using Cyrotor.Unity.Xml.Template;
using UnityEngine;

public interface IAudioLayeredMusicService : IService, Cyrotor.Unity.Audio.IAudioLayeredMusicService
{
    void PlayAmbianceMusic();

    void StopAmbianceMusic();
}
