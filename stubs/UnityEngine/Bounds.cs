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
    }
}
