// Stands in for the engine's UnityEngine.FilterMode: how a texture is sampled between texels.
namespace UnityEngine
{
    /// <summary>
    /// Texture filtering.
    /// </summary>
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
    }
}
