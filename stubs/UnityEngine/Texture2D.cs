// Stands in for the engine's UnityEngine.Texture2D: a texture whose pixels are held in memory. Apply has no GPU to
// upload to; it only makes the pixels unreadable when asked. ReadPixels reads the active render target, which holds
// nothing drawn (transparent black).
using System;

namespace UnityEngine
{
    /// <summary>
    /// A texture with its pixels, row by row from the bottom left.
    /// </summary>
    public class Texture2D : Texture
    {
        private Color[] pixels;

        private bool readable = true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            this.format = format;
            this.pixels = new Color[width * height];
        }

        public TextureFormat format { get; private set; }

        /// <summary>
        /// Sets one pixel; coordinates outside the texture wrap or clamp as wrapMode says.
        /// </summary>
        public void SetPixel(int x, int y, Color color)
        {
            this.CheckReadable();
            this.pixels[this.Wrap(y, this.height) * this.width + this.Wrap(x, this.width)] = color;
        }

        /// <summary>
        /// Sets every pixel, row by row from the bottom left.
        /// </summary>
        public void SetPixels32(Color32[] colors)
        {
            this.CheckReadable();
            if (colors.Length != this.pixels.Length)
            {
                throw new ArgumentException("SetPixels32 called with invalid number of pixels in the array");
            }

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
            this.CheckReadable();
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

        public void Apply()
        {
            this.Apply(true, false);
        }

        /// <summary>
        /// Hands the pixels to the graphics card (there is none); makeNoLongerReadable drops the copy in memory.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            this.readable = !makeNoLongerReadable;
        }

        /// <summary>
        /// Compresses to DXT1, or DXT5 when the format has alpha.
        /// </summary>
        public void Compress(bool highQuality)
        {
            this.format = this.format == TextureFormat.RGB24 || this.format == TextureFormat.DXT1 ? TextureFormat.DXT1 : TextureFormat.DXT5;
        }

        private void CheckReadable()
        {
            if (!this.readable)
            {
                throw new InvalidOperationException("Texture '" + this.name + "' is not readable.");
            }
        }

        private int Wrap(int coordinate, int size)
        {
            if (this.wrapMode == TextureWrapMode.Clamp)
            {
                return Mathf.Clamp(coordinate, 0, size - 1);
            }

            return ((coordinate % size) + size) % size;
        }
    }
}
