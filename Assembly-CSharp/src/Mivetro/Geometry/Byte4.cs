using System.IO;

namespace Mivetro.Geometry
{
    /// <summary>
    /// Four bytes (a vertex colour; X may hold a terrain index); stored as four bytes X, Y, Z, W.
    /// </summary>
    public struct Byte4
    {
        public byte X;

        public byte Y;

        public byte Z;

        public byte W;

        public Byte4(byte x, byte y, byte z, byte w)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
            this.W = w;
        }

        public static Byte4 Zero
        {
            get { return new Byte4(0, 0, 0, 0); }
        }

        public static void Serialize(BinaryWriter writer, Byte4 v)
        {
            writer.Write(v.X);
            writer.Write(v.Y);
            writer.Write(v.Z);
            writer.Write(v.W);
        }

        public static Byte4 Deserialize(BinaryReader reader)
        {
            byte[] bytes = reader.ReadBytes(4);
            return new Byte4(bytes[0], bytes[1], bytes[2], bytes[3]);
        }
    }
}
