// Stands in for the engine's UnityEngine.Plane: the points p where Dot(normal, p) + distance = 0.
namespace UnityEngine
{
    /// <summary>
    /// An infinite plane; normal points to its positive side.
    /// </summary>
    public struct Plane
    {
        public Plane(Vector3 inNormal, float d)
            : this()
        {
            this.normal = inNormal.normalized;
            this.distance = d;
        }

        public Vector3 normal { get; private set; }

        public float distance { get; private set; }

        /// <summary>
        /// Where the ray meets the plane: enter is the distance along the ray, true when it meets it ahead of its origin.
        /// </summary>
        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.direction, this.normal);
            float toPlane = -Vector3.Dot(ray.origin, this.normal) - this.distance;
            if (System.Math.Abs(along) < 1E-06f)
            {
                enter = 0f;
                return false;
            }

            enter = toPlane / along;
            return enter > 0f;
        }
    }
}
