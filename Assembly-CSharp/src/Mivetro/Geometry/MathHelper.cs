using System;

namespace Mivetro.Geometry
{
    /// <summary>
    /// Plane tests of the world geometry's picks (the XZ plane, triangles of either winding).
    /// </summary>
    public static class MathHelper
    {
        /// <summary>Whether the point lies in the triangle or on its edges.</summary>
        public static bool IsInTriangle2D(Vector2 point, Vector2 p0, Vector2 p1, Vector2 p2)
        {
            float c0 = Vector2.Cross(p1 - p0, point - p0);
            float c1 = Vector2.Cross(p2 - p1, point - p1);
            float c2 = Vector2.Cross(p0 - p2, point - p2);
            bool hasNegative = c0 < 0f || c1 < 0f || c2 < 0f;
            bool hasPositive = c0 > 0f || c1 > 0f || c2 > 0f;
            return !(hasNegative && hasPositive);
        }

        /// <summary>0 inside the triangle, else the distance to its nearest edge.</summary>
        public static float DistanceTriangle2D(Vector2 point, Vector2 p0, Vector2 p1, Vector2 p2)
        {
            if (MathHelper.IsInTriangle2D(point, p0, p1, p2))
            {
                return 0f;
            }
            float d0 = MathHelper.DistanceSegment2D(point, p0, p1);
            float d1 = MathHelper.DistanceSegment2D(point, p1, p2);
            return Math.Min(Math.Min(d0, d1), MathHelper.DistanceSegment2D(point, p2, p0));
        }

        private static float DistanceSegment2D(Vector2 point, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float lengthSquared = Vector2.Dot(ab, ab);
            float t = lengthSquared > 0f ? Math.Max(0f, Math.Min(1f, Vector2.Dot(point - a, ab) / lengthSquared)) : 0f;
            Vector2 d = point - (a + ab * t);
            return (float)Math.Sqrt(Vector2.Dot(d, d));
        }
    }
}
