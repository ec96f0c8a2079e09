// Stands in for the engine's UnityEngine.GUIContent: what an immediate-mode GUI element shows.
namespace UnityEngine
{
    /// <summary>
    /// The content of a GUI element.
    /// </summary>
    public class GUIContent
    {
        public string text { get; set; } = string.Empty;
    }
}
