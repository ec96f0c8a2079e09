// Stands in for the engine's UnityEngine.QualitySettings: the six quality levels of a new project and the one chosen
// (held: nothing is rendered).
namespace UnityEngine
{
    /// <summary>
    /// The rendering quality levels.
    /// </summary>
    public static class QualitySettings
    {
        private static int level = 5;

        public static string[] names { get; } = new string[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };

        public static int GetQualityLevel()
        {
            return QualitySettings.level;
        }

        public static void SetQualityLevel(int index)
        {
            QualitySettings.level = Mathf.Clamp(index, 0, QualitySettings.names.Length - 1);
        }
    }
}
