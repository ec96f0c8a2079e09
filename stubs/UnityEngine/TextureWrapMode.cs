// Stands in for the engine's UnityEngine.TextureWrapMode: how a texture is sampled outside 0..1.
namespace UnityEngine
{
    /// <summary>
    /// Texture wrapping.
    /// </summary>
    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
    }
}
