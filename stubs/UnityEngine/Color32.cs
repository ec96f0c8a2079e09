// Stands in for the engine's UnityEngine.Color32: an RGBA colour with byte components, 0 to 255.
namespace UnityEngine
{
    /// <summary>
    /// A 32-bit colour; converts to and from Color.
    /// </summary>
    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Color32 c)
        {
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        }
    }
}
