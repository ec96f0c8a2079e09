// Stands in for the engine's UnityEngine.Renderer: the component that draws its GameObject with materials. It draws
// nothing; it holds its materials and settings. As in the engine, reading material(s) first gives the renderer its
// own copies of the shared materials, so changing them touches no other renderer (a clone makes its own copies too).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Draws its GameObject with its materials.
    /// </summary>
    public class Renderer : Component
    {
        private Material[] shared = new Material[0];

        /// <summary>
        /// Whether the materials are this renderer's own copies; a clone starts without.
        /// </summary>
        [NonSerialized]
        private bool ownMaterials;

        public bool enabled { get; set; } = true;

        public bool castShadows { get; set; } = true;

        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get { return this.shared.Length > 0 ? this.shared[0] : null; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])this.shared.Clone(); }
            set
            {
                this.shared = value == null ? new Material[0] : (Material[])value.Clone();
                this.ownMaterials = false;
            }
        }

        /// <summary>
        /// The first material, made the renderer's own copy on first use.
        /// </summary>
        public Material material
        {
            get
            {
                Material[] owned = this.materials;
                return owned.Length > 0 ? owned[0] : null;
            }

            set
            {
                this.materials = new Material[] { value };
            }
        }

        /// <summary>
        /// The materials, made the renderer's own copies on first use.
        /// </summary>
        public Material[] materials
        {
            get
            {
                if (!this.ownMaterials)
                {
                    Material[] copies = new Material[this.shared.Length];
                    for (int index = 0; index < copies.Length; index++)
                    {
                        if (this.shared[index] != null)
                        {
                            copies[index] = new Material(this.shared[index]);
                            copies[index].name = this.shared[index].name + " (Instance)";
                        }
                    }

                    this.shared = copies;
                    this.ownMaterials = true;
                }

                return (Material[])this.shared.Clone();
            }

            set
            {
                this.shared = value == null ? new Material[0] : (Material[])value.Clone();
                this.ownMaterials = true;
            }
        }
    }
}
