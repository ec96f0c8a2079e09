// Stands in for the engine's UnityEngine.MeshFilter: holds the mesh that the GameObject's MeshRenderer draws. As in
// the engine, reading mesh gives the filter its own copy of a shared mesh.
namespace UnityEngine
{
    /// <summary>
    /// Holds the mesh of its GameObject.
    /// </summary>
    public sealed class MeshFilter : Component
    {
        private Mesh ownMesh;

        public Mesh sharedMesh { get; private set; }

        /// <summary>
        /// The filter's own mesh: a copy of the shared mesh on first use, or a new empty mesh when there is none.
        /// </summary>
        public Mesh mesh
        {
            get
            {
                if (this.sharedMesh == null || this.sharedMesh != this.ownMesh)
                {
                    Mesh copy = this.sharedMesh == null ? new Mesh() : (Mesh)Object.Instantiate(this.sharedMesh);
                    copy.name = this.sharedMesh == null ? string.Empty : this.sharedMesh.name + " Instance";
                    this.sharedMesh = this.ownMesh = copy;
                }

                return this.ownMesh;
            }

            set
            {
                this.sharedMesh = this.ownMesh = value;
            }
        }
    }
}
