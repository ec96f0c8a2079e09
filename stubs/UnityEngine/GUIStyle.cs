// Stands in for the engine's UnityEngine.GUIStyle: how an immediate-mode GUI element looks.
namespace UnityEngine
{
    /// <summary>
    /// The look of an immediate-mode GUI element.
    /// </summary>
    public sealed class GUIStyle
    {
        /// <summary>
        /// The font size in points; 0 is the font's own size.
        /// </summary>
        public int fontSize { get; set; }
    }
}
