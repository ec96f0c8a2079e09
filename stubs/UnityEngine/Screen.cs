// Stands in for the engine's UnityEngine.Screen: the player's window, 1280x720 windowed until SetResolution;
// nothing is displayed.
namespace UnityEngine
{
    /// <summary>
    /// The size and mode of the player's window.
    /// </summary>
    public static class Screen
    {
        public static int width { get; private set; } = 1280;

        public static int height { get; private set; } = 720;

        public static bool fullScreen { get; set; }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            Screen.fullScreen = fullscreen;
        }
    }
}
