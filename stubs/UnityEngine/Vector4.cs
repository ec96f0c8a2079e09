// Stands in for the engine's UnityEngine.Vector4: a four-component float vector (shader parameters, matrix columns).
using System;

namespace UnityEngine
{
    /// <summary>
    /// A four-component vector.
    /// </summary>
    public struct Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Vector4 zero
        {
            get { return new Vector4(0f, 0f, 0f, 0f); }
        }

        public float magnitude
        {
            get { return (float)Math.Sqrt(this.x * this.x + this.y * this.y + this.z * this.z + this.w * this.w); }
        }

        public Vector4 normalized
        {
            get
            {
                float magnitude = this.magnitude;
                return magnitude > Vector3.kEpsilon ? this * (1f / magnitude) : Vector4.zero;
            }
        }

        public static Vector4 Lerp(Vector4 from, Vector4 to, float t)
        {
            t = Mathf.Clamp01(t);
            return new Vector4(from.x + (to.x - from.x) * t, from.y + (to.y - from.y) * t, from.z + (to.z - from.z) * t, from.w + (to.w - from.w) * t);
        }

        public static implicit operator Vector4(Vector3 v)
        {
            return new Vector4(v.x, v.y, v.z, 0f);
        }

        public static implicit operator Vector3(Vector4 v)
        {
            return new Vector3(v.x, v.y, v.z);
        }

        public static Vector4 operator +(Vector4 a, Vector4 b)
        {
            return new Vector4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
        }

        public static Vector4 operator -(Vector4 a, Vector4 b)
        {
            return new Vector4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
        }

        public static Vector4 operator *(Vector4 a, float d)
        {
            return new Vector4(a.x * d, a.y * d, a.z * d, a.w * d);
        }

        public static Vector4 operator *(float d, Vector4 a)
        {
            return new Vector4(a.x * d, a.y * d, a.z * d, a.w * d);
        }

        /// <summary>
        /// Equal when closer than the engine's tolerance (squared distance under 1e-10).
        /// </summary>
        public static bool operator ==(Vector4 lhs, Vector4 rhs)
        {
            Vector4 delta = lhs - rhs;
            return delta.x * delta.x + delta.y * delta.y + delta.z * delta.z + delta.w * delta.w < 9.99999944E-11f;
        }

        public static bool operator !=(Vector4 lhs, Vector4 rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object other)
        {
            return other is Vector4 && this.x.Equals(((Vector4)other).x) && this.y.Equals(((Vector4)other).y) && this.z.Equals(((Vector4)other).z) && this.w.Equals(((Vector4)other).w);
        }

        public override int GetHashCode()
        {
            return this.x.GetHashCode() ^ this.y.GetHashCode() << 2 ^ this.z.GetHashCode() >> 2 ^ this.w.GetHashCode() >> 1;
        }
    }
}
