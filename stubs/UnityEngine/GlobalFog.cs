// Stands in for the engine's global fog image effect (a camera component): it holds its settings and whether it is
// enabled; nothing is rendered.

/// <summary>
/// The global fog effect on a camera.
/// </summary>
public class GlobalFog : UnityEngine.MonoBehaviour
{
    public float startDistance = 200f;

    public float globalDensity = 1f;

    public UnityEngine.Color globalFogColor = UnityEngine.Color.grey;
}
