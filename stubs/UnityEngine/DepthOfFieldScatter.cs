// Stands in for the engine's depth of field image effect (a camera component): it holds its settings and whether it
// is enabled; nothing is rendered.

/// <summary>
/// The depth of field effect on a camera.
/// </summary>
public class DepthOfFieldScatter : UnityEngine.MonoBehaviour
{
    public float focalLength = 10f;

    public BlurQuality blurQuality = BlurQuality.Medium;

    /// <summary>
    /// The quality of the blur.
    /// </summary>
    public enum BlurQuality
    {
        Low,
        Medium,
        High,
    }
}
