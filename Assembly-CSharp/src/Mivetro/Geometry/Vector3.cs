/*
 * Value type for 3D world positions and directions: component-wise and scalar arithmetic, dot and
 * cross products, distance, interpolation and normalization, each returning a new value. XZ hands
 * the horizontal part to the plane code, and Serialize and Deserialize share one X, Y, Z layout.
 */
using System;
using System.IO;

namespace Mivetro.Geometry
{
    /// <summary>
    /// A 3D vector of the world geometry (Y up); stored as three little-endian float32.
    /// </summary>
    public struct Vector3
    {
        public float X;

        public float Y;

        public float Z;

        public Vector3(float x, float y, float z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        public static Vector3 Zero
        {
            get { return new Vector3(0f, 0f, 0f); }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static Vector3 operator -(Vector3 a)
        {
            return new Vector3(-a.X, -a.Y, -a.Z);
        }

        public static Vector3 operator *(Vector3 a, float f)
        {
            return new Vector3(a.X * f, a.Y * f, a.Z * f);
        }

        /// <summary>
        /// Scalar-first form, so 2f * v and v * 2f give the same result.
        /// </summary>
        public static Vector3 operator *(float f, Vector3 a)
        {
            return a * f;
        }

        public static Vector3 operator *(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
        }

        /// <summary>
        /// Dividing by zero gives infinite or NaN components under float rules rather than an
        /// exception.
        /// </summary>
        public static Vector3 operator /(Vector3 a, float f)
        {
            return new Vector3(a.X / f, a.Y / f, a.Z / f);
        }

        /// <summary>The (X, Z) plane part.</summary>
        public Vector2 XZ()
        {
            // Drops the up component, giving the plane coordinates that MathHelper's tests expect.
            return new Vector2(this.X, this.Z);
        }

        public static float Dot(Vector3 a, Vector3 b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            // Right-handed: Cross((1, 0, 0), (0, 1, 0)) is (0, 0, 1); swapping the arguments
            // negates the result.
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            Vector3 d = a - b;
            // Euclidean length of the difference: from (0, 0, 0) to (3, 4, 0) it is 5.
            return (float)Math.Sqrt(Vector3.Dot(d, d));
        }

        public static Vector3 Min(Vector3 a, Vector3 b)
        {
            return new Vector3(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));
        }

        public static Vector3 Max(Vector3 a, Vector3 b)
        {
            return new Vector3(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            // t is not clamped, so values outside 0..1 extrapolate.
            return a + (b - a) * t;
        }

        public static Vector3 Normalize(Vector3 v)
        {
            // A zero-length vector comes back as Zero rather than with NaN components.
            return Vector3.NormalizeReplaceIfNull(v, Vector3.Zero);
        }

        /// <summary>The unit vector of v, or replacement when v has no length.</summary>
        public static Vector3 NormalizeReplaceIfNull(Vector3 v, Vector3 replacement)
        {
            float length = (float)Math.Sqrt(Vector3.Dot(v, v));
            // float.Epsilon is the smallest positive float, so only a zero length, or one at that
            // smallest step, takes the replacement. Any other length is divided out: (3, 0, 4) has
            // length 5 and becomes (0.6, 0, 0.8).
            if (length <= float.Epsilon)
            {
                return replacement;
            }
            return v / length;
        }

        public static void Serialize(BinaryWriter writer, Vector3 v)
        {
            writer.Write(v.X);
            writer.Write(v.Y);
            writer.Write(v.Z);
        }

        public static Vector3 Deserialize(BinaryReader reader)
        {
            // Locals fix the read order to X, Y, Z, matching Serialize.
            float x = reader.ReadSingle();
            float y = reader.ReadSingle();
            return new Vector3(x, y, reader.ReadSingle());
        }
    }
}
