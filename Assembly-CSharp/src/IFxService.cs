/*
 * Effect service keyed by ulong IDs: Get returns an ID for an effect name, with an optional audio
 * emitter. Play, Stop, IsLooping, SetSoundEventName and TryGetTransform then take that ID.
 */
using Cyrotor.Unity.Framework;

public interface IFxService : IService
{
    ulong Get(string fxName, AudioEmitter audioEmitter = null);

    bool IsLooping(ulong fxID);

    void Play(ulong fxID);

    void SetSoundEventName(ulong fxID, string soundEventName);

    void Stop(ulong fxID);

    bool TryGetTransform(ulong fxID, out UnityEngine.Transform transform);
}
