// Stands in for the engine's UnityEngine.Texture: the base of textures, holding their size and sampling settings.
namespace UnityEngine
{
    /// <summary>
    /// Base of textures: size and sampling settings.
    /// </summary>
    public class Texture : Object
    {
        public int width { get; protected set; }

        public int height { get; protected set; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; }
    }
}
