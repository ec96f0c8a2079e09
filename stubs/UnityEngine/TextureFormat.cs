// Stands in for the engine's UnityEngine.TextureFormat: the pixel format of a Texture2D (DXT1/DXT5 are what
// Compress turns a texture into).
namespace UnityEngine
{
    /// <summary>
    /// Texture2D pixel formats.
    /// </summary>
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        DXT1 = 10,
        DXT5 = 12,
    }
}
