// Stands in for the engine's UnityEngine.RenderTexture: a texture that cameras and blits render into. Nothing draws,
// so it holds no pixels; the active target and the settings are held.
namespace UnityEngine
{
    /// <summary>
    /// A render target texture.
    /// </summary>
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.ARGB32)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.format = format;
            this.wrapMode = TextureWrapMode.Clamp;
        }

        /// <summary>
        /// The render target that draws and ReadPixels use; null is the screen.
        /// </summary>
        public static RenderTexture active { get; set; }

        public RenderTextureFormat format { get; set; }

        public bool useMipMap { get; set; }

        public bool generateMips { get; set; } = true;

        /// <summary>
        /// A render texture of that size for a short use; as no graphics memory is pooled, a new one.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            return new RenderTexture(width, height, depthBuffer);
        }

        /// <summary>
        /// Ends the use of a texture from GetTemporary: it is destroyed.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp)
        {
            Object.Destroy(temp);
        }

        /// <summary>
        /// Creates the texture on the graphics card: there is none, so there is nothing to allocate and it succeeds.
        /// </summary>
        public bool Create()
        {
            return true;
        }
    }
}
