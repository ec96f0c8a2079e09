// Stands in for the engine's UnityEngine.MeshTopology: how the indices of a sub-mesh make primitives.
namespace UnityEngine
{
    /// <summary>
    /// The primitives that a sub-mesh's indices make.
    /// </summary>
    public enum MeshTopology
    {
        Triangles = 0,
    }
}
