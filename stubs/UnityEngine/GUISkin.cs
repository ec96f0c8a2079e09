// Stands in for the engine's UnityEngine.GUISkin: the styles of the immediate-mode GUI.
namespace UnityEngine
{
    /// <summary>
    /// The styles of the immediate-mode GUI.
    /// </summary>
    public sealed class GUISkin : Object
    {
        public GUIStyle label { get; set; } = new GUIStyle();
    }
}
