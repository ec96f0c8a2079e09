// Stands in for the engine's UnityEngine.Coroutine: a running coroutine (skeleton).
namespace UnityEngine
{
    /// <summary>
    /// A coroutine started by MonoBehaviour.StartCoroutine; yield it to wait for its end.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
    }
}
