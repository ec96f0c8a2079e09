// Stands in for the engine's UnityEngine.Quaternion: a rotation as a unit quaternion, angles in degrees.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A rotation. Euler angles apply about z, then x, then y, as in the engine.
    /// </summary>
    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity
        {
            get { return new Quaternion(0f, 0f, 0f, 1f); }
        }

        /// <summary>
        /// The rotation's Euler angles in degrees, each in [0, 360).
        /// </summary>
        public Vector3 eulerAngles
        {
            get
            {
                float sinX = Mathf.Clamp(-2f * (this.y * this.z - this.x * this.w), -1f, 1f);
                float angleX = (float)Math.Asin(sinX);
                float angleY;
                float angleZ;
                if (Math.Abs(sinX) < 0.9999f)
                {
                    angleY = Mathf.Atan2(2f * (this.x * this.z + this.y * this.w), 1f - 2f * (this.x * this.x + this.y * this.y));
                    angleZ = Mathf.Atan2(2f * (this.x * this.y + this.z * this.w), 1f - 2f * (this.x * this.x + this.z * this.z));
                }
                else
                {
                    // Gimbal lock: y and z turn about the same axis, so z is taken as 0.
                    angleY = Mathf.Atan2(-2f * (this.x * this.z - this.y * this.w), 1f - 2f * (this.y * this.y + this.z * this.z));
                    angleZ = 0f;
                }

                return new Vector3(Quaternion.Wrap(angleX * Mathf.Rad2Deg), Quaternion.Wrap(angleY * Mathf.Rad2Deg), Quaternion.Wrap(angleZ * Mathf.Rad2Deg));
            }
        }

        public static Quaternion Euler(float x, float y, float z)
        {
            return Quaternion.AngleAxis(y, Vector3.up) * Quaternion.AngleAxis(x, new Vector3(1f, 0f, 0f)) * Quaternion.AngleAxis(z, Vector3.forward);
        }

        public static Quaternion Euler(Vector3 euler)
        {
            return Quaternion.Euler(euler.x, euler.y, euler.z);
        }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            axis = axis.normalized;
            float half = angle * Mathf.Deg2Rad * 0.5f;
            float sin = Mathf.Sin(half);
            return new Quaternion(axis.x * sin, axis.y * sin, axis.z * sin, Mathf.Cos(half));
        }

        public static Quaternion LookRotation(Vector3 forward)
        {
            return Quaternion.LookRotation(forward, Vector3.up);
        }

        /// <summary>
        /// The rotation whose z axis looks along forward and whose y axis lies as close to upwards as it can.
        /// </summary>
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 axisZ = forward.normalized;
            if (axisZ == Vector3.zero)
            {
                // Unlike the engine, which also logs a "Look rotation viewing vector is zero"
                // message before giving identity for a zero forward vector, this stub gives
                // identity without any message.
                return Quaternion.identity;
            }

            Vector3 axisX = Vector3.Cross(upwards, axisZ).normalized;
            if (axisX == Vector3.zero)
            {
                return Quaternion.FromToRotation(Vector3.forward, axisZ);
            }

            Vector3 axisY = Vector3.Cross(axisZ, axisX);
            float trace = axisX.x + axisY.y + axisZ.z;
            Quaternion result;
            if (trace > 0f)
            {
                float s = (float)Math.Sqrt(trace + 1f) * 2f;
                result = new Quaternion((axisY.z - axisZ.y) / s, (axisZ.x - axisX.z) / s, (axisX.y - axisY.x) / s, 0.25f * s);
            }
            else if (axisX.x > axisY.y && axisX.x > axisZ.z)
            {
                float s = (float)Math.Sqrt(1f + axisX.x - axisY.y - axisZ.z) * 2f;
                result = new Quaternion(0.25f * s, (axisY.x + axisX.y) / s, (axisZ.x + axisX.z) / s, (axisY.z - axisZ.y) / s);
            }
            else if (axisY.y > axisZ.z)
            {
                float s = (float)Math.Sqrt(1f + axisY.y - axisX.x - axisZ.z) * 2f;
                result = new Quaternion((axisY.x + axisX.y) / s, 0.25f * s, (axisZ.y + axisY.z) / s, (axisZ.x - axisX.z) / s);
            }
            else
            {
                float s = (float)Math.Sqrt(1f + axisZ.z - axisX.x - axisY.y) * 2f;
                result = new Quaternion((axisZ.x + axisX.z) / s, (axisZ.y + axisY.z) / s, 0.25f * s, (axisX.y - axisY.x) / s);
            }

            return result;
        }

        /// <summary>
        /// The shortest rotation that turns fromDirection onto toDirection.
        /// </summary>
        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            Vector3 from = fromDirection.normalized;
            Vector3 to = toDirection.normalized;
            float dot = Vector3.Dot(from, to);
            if (dot >= 1f - Vector3.kEpsilon)
            {
                return Quaternion.identity;
            }

            if (dot <= -1f + Vector3.kEpsilon)
            {
                Vector3 axis = Vector3.Cross(new Vector3(1f, 0f, 0f), from);
                if (axis.sqrMagnitude < Vector3.kEpsilon)
                {
                    axis = Vector3.Cross(Vector3.up, from);
                }

                return Quaternion.AngleAxis(180f, axis);
            }

            float s = (float)Math.Sqrt((1f + dot) * 2f);
            Vector3 cross = Vector3.Cross(from, to) / s;
            return Quaternion.Normalize(new Quaternion(cross.x, cross.y, cross.z, s * 0.5f));
        }

        /// <summary>
        /// Blends a towards b along the shorter way, t clamped to [0, 1], and normalizes the result.
        /// </summary>
        public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp01(t);
            float sign = Quaternion.Dot(a, b) < 0f ? -1f : 1f;
            return Quaternion.Normalize(new Quaternion(a.x + (sign * b.x - a.x) * t, a.y + (sign * b.y - a.y) * t, a.z + (sign * b.z - a.z) * t, a.w + (sign * b.w - a.w) * t));
        }

        public static Quaternion Inverse(Quaternion rotation)
        {
            return new Quaternion(-rotation.x, -rotation.y, -rotation.z, rotation.w);
        }

        public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
        {
            return new Quaternion(
                lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
                lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
                lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
                lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
        }

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            Vector3 axis = new Vector3(rotation.x, rotation.y, rotation.z);
            Vector3 t = Vector3.Cross(axis, point) * 2f;
            return point + t * rotation.w + Vector3.Cross(axis, t);
        }

        private static float Dot(Quaternion a, Quaternion b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        }

        private static Quaternion Normalize(Quaternion q)
        {
            float length = (float)Math.Sqrt(Quaternion.Dot(q, q));
            return length > Vector3.kEpsilon ? new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length) : Quaternion.identity;
        }

        private static float Wrap(float degrees)
        {
            degrees %= 360f;
            return degrees < 0f ? degrees + 360f : degrees;
        }
    }
}
