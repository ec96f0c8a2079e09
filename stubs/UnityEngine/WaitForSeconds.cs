// Stands in for the engine's UnityEngine.WaitForSeconds: a coroutine yielding it resumes once Time.time has
// advanced by the delay.
namespace UnityEngine
{
    /// <summary>
    /// Suspends a coroutine for a number of seconds of game time.
    /// </summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            this.Seconds = seconds;
        }
    }
}
