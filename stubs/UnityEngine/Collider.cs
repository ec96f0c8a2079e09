// Stands in for the engine's UnityEngine.Collider. There is no physics; a collider holds whether it is enabled and
// answers the world box of its shape, which in this stand-in is the mesh of its GameObject's MeshFilter.
namespace UnityEngine
{
    /// <summary>
    /// The shape of a GameObject for physics and picking.
    /// </summary>
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>
        /// The world-space box around the shape: the box of the GameObject's mesh placed by its transform, or an empty
        /// box at its position when it has no mesh.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = this.GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null)
                {
                    return new Bounds(this.transform.position, Vector3.zero);
                }

                Bounds local = filter.sharedMesh.bounds;
                Matrix4x4 matrix = this.transform.localToWorldMatrix;
                Vector3 min = matrix.MultiplyPoint(local.min);
                Vector3 max = min;
                for (int corner = 1; corner < 8; corner++)
                {
                    Vector3 point = matrix.MultiplyPoint(new Vector3(
                        (corner & 1) == 0 ? local.min.x : local.max.x,
                        (corner & 2) == 0 ? local.min.y : local.max.y,
                        (corner & 4) == 0 ? local.min.z : local.max.z));
                    min = Vector3.Min(min, point);
                    max = Vector3.Max(max, point);
                }

                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }
}
