using UnityEngine;

namespace Cyrotor.Unity.Audio
{
    /// <summary>
    /// The component through which a game object emits its sounds. No audio plays here (the audio framework is a
    /// later part): the game's units add it to their objects, and the sound events come with the audio work.
    /// </summary>
    public class AudioEmitter : MonoBehaviour
    {
    }
}
