// Stands in for the engine's UnityEngine.Light: a light source. Nothing is lit; the light holds its settings.
namespace UnityEngine
{
    /// <summary>
    /// A light source.
    /// </summary>
    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;

        public float intensity { get; set; } = 1f;

        /// <summary>
        /// How far a point or spot light reaches, in world units.
        /// </summary>
        public float range { get; set; } = 10f;

        public float shadowStrength { get; set; } = 1f;
    }
}
