// Stands in for the engine's bloom and lens flares image effect (a camera component): it holds its settings and
// whether it is enabled; nothing is rendered.

/// <summary>
/// The bloom and lens flares effect on a camera.
/// </summary>
public class BloomAndLensFlares : UnityEngine.MonoBehaviour
{
    public float bloomIntensity = 1f;

    public float bloomThreshhold = 0.5f;

    public float sepBlurSpread = 1.5f;
}
