// Stands in for the engine's UnityEngine.CombineInstance: one mesh part handed to Mesh.CombineMeshes.
namespace UnityEngine
{
    /// <summary>
    /// A sub-mesh of a mesh and the matrix to place it with.
    /// </summary>
    public struct CombineInstance
    {
        public Mesh mesh { get; set; }

        public int subMeshIndex { get; set; }

        public Matrix4x4 transform { get; set; }
    }
}
