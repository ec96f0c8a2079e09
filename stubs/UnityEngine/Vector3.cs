// Stands in for the engine's UnityEngine.Vector3: a three-component float vector.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A point or direction in 3D space.
    /// </summary>
    public struct Vector3
    {
        public const float kEpsilon = 1E-05f;

        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Vector3(float x, float y)
        {
            this.x = x;
            this.y = y;
            this.z = 0f;
        }

        public static Vector3 zero
        {
            get { return new Vector3(0f, 0f, 0f); }
        }

        public static Vector3 one
        {
            get { return new Vector3(1f, 1f, 1f); }
        }

        public static Vector3 up
        {
            get { return new Vector3(0f, 1f, 0f); }
        }

        public static Vector3 down
        {
            get { return new Vector3(0f, -1f, 0f); }
        }

        public static Vector3 forward
        {
            get { return new Vector3(0f, 0f, 1f); }
        }

        public float magnitude
        {
            get { return (float)Math.Sqrt(this.x * this.x + this.y * this.y + this.z * this.z); }
        }

        public float sqrMagnitude
        {
            get { return this.x * this.x + this.y * this.y + this.z * this.z; }
        }

        public Vector3 normalized
        {
            get { return Vector3.Normalize(this); }
        }

        public void Normalize()
        {
            this = Vector3.Normalize(this);
        }

        public static Vector3 Normalize(Vector3 value)
        {
            float magnitude = value.magnitude;
            return magnitude > kEpsilon ? value / magnitude : Vector3.zero;
        }

        public static float SqrMagnitude(Vector3 a)
        {
            return a.sqrMagnitude;
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            return (a - b).magnitude;
        }

        public static float Dot(Vector3 lhs, Vector3 rhs)
        {
            return lhs.x * rhs.x + lhs.y * rhs.y + lhs.z * rhs.z;
        }

        public static Vector3 Cross(Vector3 lhs, Vector3 rhs)
        {
            return new Vector3(lhs.y * rhs.z - lhs.z * rhs.y, lhs.z * rhs.x - lhs.x * rhs.z, lhs.x * rhs.y - lhs.y * rhs.x);
        }

        /// <summary>
        /// The angle in degrees, 0 to 180, between the two directions.
        /// </summary>
        public static float Angle(Vector3 from, Vector3 to)
        {
            // A vector with a magnitude of kEpsilon or less normalizes to zero in this stub, which
            // makes the dot product 0 and the result 90 degrees, unlike Unity, which returns 0
            // when either vector is that short.
            return (float)Math.Acos(Mathf.Clamp(Vector3.Dot(from.normalized, to.normalized), -1f, 1f)) * Mathf.Rad2Deg;
        }

        public static Vector3 Lerp(Vector3 from, Vector3 to, float t)
        {
            t = Mathf.Clamp01(t);
            return new Vector3(from.x + (to.x - from.x) * t, from.y + (to.y - from.y) * t, from.z + (to.z - from.z) * t);
        }

        public static Vector3 Min(Vector3 lhs, Vector3 rhs)
        {
            return new Vector3(Mathf.Min(lhs.x, rhs.x), Mathf.Min(lhs.y, rhs.y), Mathf.Min(lhs.z, rhs.z));
        }

        public static Vector3 Max(Vector3 lhs, Vector3 rhs)
        {
            return new Vector3(Mathf.Max(lhs.x, rhs.x), Mathf.Max(lhs.y, rhs.y), Mathf.Max(lhs.z, rhs.z));
        }

        /// <summary>
        /// Turns current towards target by at most maxRadiansDelta, and moves its length towards target's by at most
        /// maxMagnitudeDelta.
        /// </summary>
        public static Vector3 RotateTowards(Vector3 current, Vector3 target, float maxRadiansDelta, float maxMagnitudeDelta)
        {
            float currentMagnitude = current.magnitude;
            float targetMagnitude = target.magnitude;
            if (currentMagnitude <= kEpsilon || targetMagnitude <= kEpsilon)
            {
                Vector3 delta = target - current;
                float distance = delta.magnitude;
                return distance <= maxMagnitudeDelta || distance == 0f ? target : current + delta / distance * maxMagnitudeDelta;
            }

            Vector3 from = current / currentMagnitude;
            Vector3 to = target / targetMagnitude;
            float angle = (float)Math.Acos(Mathf.Clamp(Vector3.Dot(from, to), -1f, 1f));
            Vector3 axis = Vector3.Cross(from, to);
            if (axis.sqrMagnitude < kEpsilon * kEpsilon)
            {
                axis = Vector3.Cross(from, Math.Abs(from.x) < 0.9f ? new Vector3(1f, 0f, 0f) : Vector3.up);
            }

            Vector3 direction = Quaternion.AngleAxis(Mathf.Min(angle, maxRadiansDelta) * Mathf.Rad2Deg, axis) * from;
            return direction * Mathf.MoveTowards(currentMagnitude, targetMagnitude, maxMagnitudeDelta);
        }

        /// <summary>
        /// Mathf.SmoothDamp on each component.
        /// </summary>
        public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime)
        {
            current.x = Mathf.SmoothDamp(current.x, target.x, ref currentVelocity.x, smoothTime);
            current.y = Mathf.SmoothDamp(current.y, target.y, ref currentVelocity.y, smoothTime);
            current.z = Mathf.SmoothDamp(current.z, target.z, ref currentVelocity.z, smoothTime);
            return current;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 operator -(Vector3 a)
        {
            return new Vector3(-a.x, -a.y, -a.z);
        }

        public static Vector3 operator *(Vector3 a, float d)
        {
            return new Vector3(a.x * d, a.y * d, a.z * d);
        }

        public static Vector3 operator *(float d, Vector3 a)
        {
            return new Vector3(a.x * d, a.y * d, a.z * d);
        }

        public static Vector3 operator /(Vector3 a, float d)
        {
            return new Vector3(a.x / d, a.y / d, a.z / d);
        }

        /// <summary>
        /// Equal when closer than the engine's tolerance (squared distance under 1e-10).
        /// </summary>
        public static bool operator ==(Vector3 lhs, Vector3 rhs)
        {
            return (lhs - rhs).sqrMagnitude < 9.99999944E-11f;
        }

        public static bool operator !=(Vector3 lhs, Vector3 rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object other)
        {
            return other is Vector3 && this.x.Equals(((Vector3)other).x) && this.y.Equals(((Vector3)other).y) && this.z.Equals(((Vector3)other).z);
        }

        public override int GetHashCode()
        {
            return this.x.GetHashCode() ^ this.y.GetHashCode() << 2 ^ this.z.GetHashCode() >> 2;
        }
    }
}
