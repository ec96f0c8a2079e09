// Stands in for the engine's UnityEngine.GL: low-level drawing on the active render target. Nothing is drawn, so
// clearing has nothing to clear.
namespace UnityEngine
{
    /// <summary>
    /// Low-level drawing calls; nothing is drawn.
    /// </summary>
    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
        }
    }
}
