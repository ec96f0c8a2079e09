// Stands in for the engine's UnityEngine.RenderSettings: the scene's lighting settings, held (nothing is lit).
namespace UnityEngine
{
    /// <summary>
    /// The scene's lighting settings.
    /// </summary>
    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
    }
}
