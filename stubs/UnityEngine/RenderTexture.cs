// Stands in for the engine's UnityEngine.RenderTexture: a texture that cameras and blits render into. Nothing draws,
// so it holds no pixels; the active target, the pool of temporary textures and the settings are held.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A render target texture.
    /// </summary>
    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> releasedTemporaries = new List<RenderTexture>();

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.ARGB32)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
            this.wrapMode = TextureWrapMode.Clamp;
        }

        /// <summary>
        /// The render target that draws and ReadPixels use; null is the screen.
        /// </summary>
        public static RenderTexture active { get; set; }

        public int depth { get; private set; }

        public RenderTextureFormat format { get; set; }

        public bool useMipMap { get; set; }

        public bool generateMips { get; set; } = true;

        /// <summary>
        /// A render texture of that size and depth, reused from those released by ReleaseTemporary when one matches.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            RenderTexture texture = RenderTexture.releasedTemporaries.Find(match => match && match.width == width && match.height == height && match.depth == depthBuffer);
            if ((object)texture == null)
            {
                return new RenderTexture(width, height, depthBuffer);
            }

            RenderTexture.releasedTemporaries.Remove(texture);
            return texture;
        }

        /// <summary>
        /// Gives back a texture from GetTemporary for later reuse.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp && !RenderTexture.releasedTemporaries.Contains(temp))
            {
                RenderTexture.releasedTemporaries.Add(temp);
            }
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
