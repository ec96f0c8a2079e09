// Stands in for the engine's UnityEngine.TextureFormat: the pixel format of a Texture2D.
namespace UnityEngine
{
    /// <summary>
    /// Texture2D pixel formats.
    /// </summary>
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
    }
}
