// Stands in for the engine's UnityEngine.Texture2D: a texture whose pixels are held in memory. There is no graphics
// card to upload them to or to compress them on. ReadPixels reads the active render target, which holds nothing
// drawn (transparent black).
namespace UnityEngine
{
    /// <summary>
    /// A texture with its pixels, row by row from the bottom left.
    /// </summary>
    public class Texture2D : Texture
    {
        private readonly Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            this.pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color)
        {
            this.pixels[y * this.width + x] = color;
        }

        /// <summary>
        /// Sets every pixel, row by row from the bottom left.
        /// </summary>
        public void SetPixels32(Color32[] colors)
        {
            for (int index = 0; index < colors.Length; index++)
            {
                this.pixels[index] = colors[index];
            }
        }

        /// <summary>
        /// Copies the source rectangle of the active render target to (destX, destY): what no draw wrote is
        /// transparent black.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height && destY + y < this.height; y++)
            {
                for (int x = 0; x < (int)source.width && destX + x < this.width; x++)
                {
                    this.pixels[(destY + y) * this.width + destX + x] = Color.clear;
                }
            }
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            this.ReadPixels(source, destX, destY);
        }

        /// <summary>
        /// Hands the pixels to the graphics card: there is none, so they stay as they are.
        /// </summary>
        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }

        /// <summary>
        /// Compresses the texture on the graphics card: there is none, so the pixels stay as they are.
        /// </summary>
        public void Compress(bool highQuality)
        {
        }
    }
}
