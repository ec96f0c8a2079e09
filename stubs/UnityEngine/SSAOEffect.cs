// Stands in for the engine's screen-space ambient occlusion image effect (a camera component): it holds its settings
// and whether it is enabled; nothing is rendered.

/// <summary>
/// The ambient occlusion effect on a camera.
/// </summary>
public class SSAOEffect : UnityEngine.MonoBehaviour
{
    public SSAOSamples m_SampleCount = SSAOSamples.Medium;

    /// <summary>
    /// How many samples the effect takes a pixel.
    /// </summary>
    public enum SSAOSamples
    {
        Low,
        Medium,
        High,
    }
}
