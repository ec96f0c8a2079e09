// Stands in for the engine's UnityEngine.Screen: the player's window, 1280x720 windowed; nothing is displayed.
namespace UnityEngine
{
    /// <summary>
    /// The size and mode of the player's window.
    /// </summary>
    public static class Screen
    {
        public static int width { get; } = 1280;

        public static int height { get; } = 720;

        public static bool fullScreen { get; }
    }
}
