// Stands in for the engine's UnityEngine.MeshFilter: holds the mesh that the GameObject's MeshRenderer draws. As in
// the engine, reading mesh gives the filter its own copy of a mesh it shares (a clone shares its original's mesh).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Holds the mesh of its GameObject.
    /// </summary>
    public sealed class MeshFilter : Component
    {
        /// <summary>
        /// Whether the shared mesh is this filter's own; a clone starts without.
        /// </summary>
        [NonSerialized]
        private bool ownMesh;

        public Mesh sharedMesh { get; private set; }

        /// <summary>
        /// The filter's own mesh: on first use a copy of the mesh it shares, or a new empty mesh when there is none.
        /// </summary>
        public Mesh mesh
        {
            get
            {
                if (this.sharedMesh == null || !this.ownMesh)
                {
                    Mesh copy = this.sharedMesh == null ? new Mesh() : (Mesh)Object.Instantiate(this.sharedMesh);
                    copy.name = this.sharedMesh == null ? string.Empty : this.sharedMesh.name + " Instance";
                    this.sharedMesh = copy;
                    this.ownMesh = true;
                }

                return this.sharedMesh;
            }

            set
            {
                this.sharedMesh = value;
                this.ownMesh = true;
            }
        }
    }
}
