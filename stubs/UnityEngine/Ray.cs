// Stands in for the engine's UnityEngine.Ray: a half-line from an origin along a unit direction.
namespace UnityEngine
{
    /// <summary>
    /// A ray; its direction is kept normalized.
    /// </summary>
    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
            : this()
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 origin { get; private set; }

        public Vector3 direction { get; private set; }

        public Vector3 GetPoint(float distance)
        {
            return this.origin + this.direction * distance;
        }
    }
}
