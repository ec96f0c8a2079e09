// Stands in for the engine's UnityEngine.Time. EngineLoop advances it by a fixed step of 1/30 s a frame, so runs
// and tests are deterministic.
namespace UnityEngine
{
    /// <summary>
    /// Game time, driven by the frame loop.
    /// </summary>
    public static class Time
    {
        internal const double Step = 1.0 / 30.0;

        /// <summary>
        /// The time at the start of this frame, in seconds since the first frame began.
        /// </summary>
        public static float time
        {
            get { return (float)Time.Elapsed; }
        }

        /// <summary>
        /// The time that the last frame took: the loop's fixed step.
        /// </summary>
        public static float deltaTime
        {
            get { return (float)Time.Step; }
        }

        /// <summary>
        /// The smoothed deltaTime: the fixed step too, as every frame takes that.
        /// </summary>
        public static float smoothDeltaTime
        {
            get { return (float)Time.Step; }
        }

        public static int frameCount { get; private set; }

        internal static double Elapsed
        {
            get { return Time.frameCount * Time.Step; }
        }

        internal static void Advance()
        {
            Time.frameCount++;
        }

        internal static void Reset()
        {
            Time.frameCount = 0;
        }
    }
}
