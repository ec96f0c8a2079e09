// Stands in for the engine's UnityEngine.RenderTextureFormat: the pixel format of a RenderTexture.
namespace UnityEngine
{
    /// <summary>
    /// RenderTexture pixel formats.
    /// </summary>
    public enum RenderTextureFormat
    {
        ARGB32 = 0,
    }
}
