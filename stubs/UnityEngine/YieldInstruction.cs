// Stands in for the engine's UnityEngine.YieldInstruction: the base of what a coroutine yields to wait.
namespace UnityEngine
{
    /// <summary>
    /// Base of the instructions a coroutine yields to wait.
    /// </summary>
    public class YieldInstruction
    {
    }
}
