// Stands in for the engine's UnityEngine.WaitForEndOfFrame: a coroutine yielding it resumes at the end of the
// frame, after LateUpdate.
namespace UnityEngine
{
    /// <summary>
    /// Suspends a coroutine until the end of the frame.
    /// </summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }
}
