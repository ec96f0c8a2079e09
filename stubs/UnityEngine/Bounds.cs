// Stands in for the engine's UnityEngine.Bounds: an axis-aligned bounding box.
namespace UnityEngine
{
    /// <summary>
    /// An axis-aligned box from its center and size; extents are half the size.
    /// </summary>
    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size)
            : this()
        {
            this.center = center;
            this.extents = size * 0.5f;
        }

        public Vector3 center { get; private set; }

        public Vector3 extents { get; private set; }

        public Vector3 size
        {
            get { return this.extents * 2f; }
        }

        public Vector3 min
        {
            get { return this.center - this.extents; }
        }

        public Vector3 max
        {
            get { return this.center + this.extents; }
        }

        /// <summary>
        /// Whether the ray meets the box ahead of its origin (the slabs of the three axes overlap along the ray).
        /// </summary>
        public bool IntersectRay(Ray ray)
        {
            float near = 0f;
            float far = float.MaxValue;
            return Bounds.Slab(ray.origin.x, ray.direction.x, this.min.x, this.max.x, ref near, ref far)
                && Bounds.Slab(ray.origin.y, ray.direction.y, this.min.y, this.max.y, ref near, ref far)
                && Bounds.Slab(ray.origin.z, ray.direction.z, this.min.z, this.max.z, ref near, ref far);
        }

        private static bool Slab(float origin, float direction, float min, float max, ref float near, ref float far)
        {
            if (System.Math.Abs(direction) < 1E-06f)
            {
                return origin >= min && origin <= max;
            }

            float first = (min - origin) / direction;
            float second = (max - origin) / direction;
            near = System.Math.Max(near, System.Math.Min(first, second));
            far = System.Math.Min(far, System.Math.Max(first, second));
            return near <= far;
        }
    }
}
