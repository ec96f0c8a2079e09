/*
 * Plain value type for the plane math of the geometry code: component-wise arithmetic, dot and
 * cross products, clamping helpers and axis-aligned box tests, each returning a new value rather
 * than changing its operands. Serialize and Deserialize share one layout, X then Y, so a change to
 * one must be matched in the other.
 */
using System;
using System.IO;

namespace Mivetro.Geometry
{
    /// <summary>
    /// A 2D vector of the world geometry (in the picks X holds world X and Y holds world Z); stored as two
    /// little-endian float32.
    /// </summary>
    public struct Vector2
    {
        public float X;

        public float Y;

        /// <summary>
        /// Puts the same value in both components, so new Vector2(2) is (2, 2).
        /// </summary>
        public Vector2(float value)
        {
            this.X = value;
            this.Y = value;
        }

        public Vector2(float x, float y)
        {
            this.X = x;
            this.Y = y;
        }

        public static Vector2 Zero
        {
            get { return new Vector2(0f, 0f); }
        }

        public static Vector2 operator +(Vector2 a, Vector2 b)
        {
            return new Vector2(a.X + b.X, a.Y + b.Y);
        }

        public static Vector2 operator -(Vector2 a, Vector2 b)
        {
            return new Vector2(a.X - b.X, a.Y - b.Y);
        }

        /// <summary>
        /// Component-wise product, not a dot product: (2, 3) * (4, 5) is (8, 15).
        /// </summary>
        public static Vector2 operator *(Vector2 a, Vector2 b)
        {
            return new Vector2(a.X * b.X, a.Y * b.Y);
        }

        public static Vector2 operator *(Vector2 a, float f)
        {
            return new Vector2(a.X * f, a.Y * f);
        }

        /// <summary>
        /// Component-wise quotient; a zero component of b gives an infinite or NaN component under
        /// float rules instead of an exception.
        /// </summary>
        public static Vector2 operator /(Vector2 a, Vector2 b)
        {
            return new Vector2(a.X / b.X, a.Y / b.Y);
        }

        public Vector2 YX()
        {
            return new Vector2(this.Y, this.X);
        }

        public static float Dot(Vector2 a, Vector2 b)
        {
            return a.X * b.X + a.Y * b.Y;
        }

        /// <summary>The z of the 3D cross product of (a, 0) and (b, 0).</summary>
        public static float Cross(Vector2 a, Vector2 b)
        {
            // Positive when b turns counterclockwise from a, negative when clockwise, zero when
            // they are parallel: Cross((1, 0), (0, 1)) is 1, and swapping the arguments gives -1.
            // MathHelper's triangle test relies on these signs.
            return a.X * b.Y - a.Y * b.X;
        }

        public static Vector2 Min(Vector2 a, Vector2 b)
        {
            return new Vector2(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y));
        }

        public static Vector2 Max(Vector2 a, Vector2 b)
        {
            return new Vector2(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
        }

        public static Vector2 Floor(Vector2 v)
        {
            return new Vector2((float)Math.Floor(v.X), (float)Math.Floor(v.Y));
        }

        /// <summary>Per component: 1 where value is at least edge, else 0.</summary>
        public static Vector2 Step(Vector2 edge, Vector2 value)
        {
            // Equality counts as reaching the edge: Step((1, 1), (0.5, 1)) is (0, 1).
            return new Vector2(value.X >= edge.X ? 1f : 0f, value.Y >= edge.Y ? 1f : 0f);
        }

        public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            // t is not clamped: 0 gives a, 1 gives b, and values outside 0..1 extrapolate along
            // the line.
            return new Vector2(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);
        }

        public static bool InBBox(Vector2 point, Vector2 min, Vector2 max)
        {
            // Bounds are inclusive; if min exceeds max on an axis, no point passes.
            return point.X >= min.X && point.X <= max.X && point.Y >= min.Y && point.Y <= max.Y;
        }

        /// <summary>Whether the boxes (min0, max0) and (min1, max1) overlap or touch.</summary>
        public static bool BBoxTouch(Vector2 min0, Vector2 max0, Vector2 min1, Vector2 max1)
        {
            // Overlap is tested per axis with inclusive bounds, so shared edges count: (0, 0)-(1,
            // 1) and (1, 0)-(2, 1) touch because 1 <= 1.
            return min0.X <= max1.X && min1.X <= max0.X && min0.Y <= max1.Y && min1.Y <= max0.Y;
        }

        public static void Serialize(BinaryWriter writer, Vector2 v)
        {
            writer.Write(v.X);
            writer.Write(v.Y);
        }

        public static Vector2 Deserialize(BinaryReader reader)
        {
            // X is read into a local first so the two reads happen in the stored order.
            float x = reader.ReadSingle();
            return new Vector2(x, reader.ReadSingle());
        }
    }
}
