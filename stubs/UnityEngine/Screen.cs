// Stands in for the engine's UnityEngine.Screen: the player's window, 1280x720 windowed; nothing is displayed.
namespace UnityEngine
{
    /// <summary>
    /// The size and mode of the player's window.
    /// </summary>
    public static class Screen
    {
        public static int width { get; private set; } = 1280;

        public static int height { get; private set; } = 720;

        public static bool fullScreen { get; private set; }

        /// <summary>
        /// Changes the window's size and mode (held: nothing is displayed).
        /// </summary>
        public static void SetResolution(int width, int height, bool fullScreen)
        {
            Screen.width = width;
            Screen.height = height;
            Screen.fullScreen = fullScreen;
        }
    }
}
