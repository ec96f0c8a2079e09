// Stands in for the engine's UnityEngine.GUI: immediate-mode GUI drawn from OnGUI. Nothing is drawn; the colours,
// depth and skin are held.
namespace UnityEngine
{
    /// <summary>
    /// Immediate-mode GUI; nothing is drawn.
    /// </summary>
    public static class GUI
    {
        public static Color color { get; set; } = Color.white;

        public static Color backgroundColor { get; set; } = Color.white;

        public static Color contentColor { get; set; } = Color.white;

        /// <summary>
        /// The sorting of the script's GUI: lower is drawn on top.
        /// </summary>
        public static int depth { get; set; }

        /// <summary>
        /// The skin in use: the default skin.
        /// </summary>
        public static GUISkin skin { get; } = new GUISkin();

        /// <summary>
        /// Draws a text label in the rectangle (there is nothing to draw it on).
        /// </summary>
        public static void Label(Rect position, string text)
        {
        }
    }
}
