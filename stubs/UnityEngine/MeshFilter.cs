// Stands in for the engine's UnityEngine.MeshFilter: holds the mesh that the GameObject's MeshRenderer draws. As in
// the engine, reading mesh gives the filter its own copy of a mesh it shares (a clone shares its original's mesh).
namespace UnityEngine
{
    /// <summary>
    /// Holds the mesh of its GameObject.
    /// </summary>
    public sealed class MeshFilter : Component
    {
        /// <summary>
        /// The filter whose own the shared mesh is; Instantiate copies the field, so a clone is not that one.
        /// </summary>
        private MeshFilter meshOwner;

        public Mesh sharedMesh { get; private set; }

        /// <summary>
        /// The filter's own mesh: on first use a copy of the mesh it shares, or a new empty mesh when there is none.
        /// </summary>
        public Mesh mesh
        {
            get
            {
                if (this.sharedMesh == null || this.meshOwner != this)
                {
                    Mesh copy = this.sharedMesh == null ? new Mesh() : (Mesh)Object.Instantiate(this.sharedMesh);
                    copy.name = this.sharedMesh == null ? string.Empty : this.sharedMesh.name + " Instance";
                    this.sharedMesh = copy;
                    this.meshOwner = this;
                }

                return this.sharedMesh;
            }

            set
            {
                this.sharedMesh = value;
                this.meshOwner = this;
            }
        }
    }
}
