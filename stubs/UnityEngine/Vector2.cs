// Stands in for the engine's UnityEngine.Vector2: a two-component float vector.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A point or direction in 2D space (screen and GUI positions, texture coordinates).
    /// </summary>
    public struct Vector2
    {
        /// <summary>
        /// A two-float vector with arithmetic operators and normalization; converting a Vector3
        /// drops its z.
        /// </summary>
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero
        {
            get { return new Vector2(0f, 0f); }
        }

        public static Vector2 one
        {
            get { return new Vector2(1f, 1f); }
        }

        public Vector2 normalized
        {
            get
            {
                float magnitude = (float)Math.Sqrt(this.x * this.x + this.y * this.y);
                return magnitude > Vector3.kEpsilon ? this / magnitude : Vector2.zero;
            }
        }

        public void Set(float newX, float newY)
        {
            this.x = newX;
            this.y = newY;
        }

        public static implicit operator Vector2(Vector3 v)
        {
            return new Vector2(v.x, v.y);
        }

        public static Vector2 operator +(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x + b.x, a.y + b.y);
        }

        public static Vector2 operator -(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x - b.x, a.y - b.y);
        }

        public static Vector2 operator *(Vector2 a, float d)
        {
            return new Vector2(a.x * d, a.y * d);
        }

        public static Vector2 operator /(Vector2 a, float d)
        {
            return new Vector2(a.x / d, a.y / d);
        }
    }
}
