// Stands in for the engine's UnityEngine.Mesh: vertex arrays and the index lists of its sub-meshes, held as the code
// sets them (the getters answer copies, as the engine does). Bounds, normals and CombineMeshes are computed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Geometry: vertex arrays and sub-meshes of indices.
    /// </summary>
    public sealed class Mesh : Object
    {
        private Vector3[] vertexArray = new Vector3[0];

        private Vector3[] normalArray = new Vector3[0];

        private Vector4[] tangentArray = new Vector4[0];

        private Vector2[] uvArray = new Vector2[0];

        private Vector2[] uv2Array = new Vector2[0];

        private Color[] colorArray = new Color[0];

        private int[][] subMeshes = new int[1][] { new int[0] };

        public Mesh()
        {
            this.name = string.Empty;
        }

        public Vector3[] vertices
        {
            get { return (Vector3[])this.vertexArray.Clone(); }
            set { this.vertexArray = Mesh.Copy(value); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])this.normalArray.Clone(); }
            set { this.normalArray = Mesh.Copy(value); }
        }

        public Vector4[] tangents
        {
            get { return (Vector4[])this.tangentArray.Clone(); }
            set { this.tangentArray = Mesh.Copy(value); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])this.uvArray.Clone(); }
            set { this.uvArray = Mesh.Copy(value); }
        }

        public Vector2[] uv2
        {
            get { return (Vector2[])this.uv2Array.Clone(); }
            set { this.uv2Array = Mesh.Copy(value); }
        }

        public Color[] colors
        {
            get { return (Color[])this.colorArray.Clone(); }
            set { this.colorArray = Mesh.Copy(value); }
        }

        public int vertexCount
        {
            get { return this.vertexArray.Length; }
        }

        /// <summary>
        /// The indices of every sub-mesh, one after the other; setting them makes a single sub-mesh.
        /// </summary>
        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (int[] indices in this.subMeshes)
                {
                    all.AddRange(indices);
                }

                return all.ToArray();
            }

            set
            {
                this.subMeshes = new int[1][];
                this.SetTriangles(value, 0);
            }
        }

        /// <summary>
        /// The number of sub-meshes; a new sub-mesh is empty, a dropped one loses its indices.
        /// </summary>
        public int subMeshCount
        {
            get
            {
                return this.subMeshes.Length;
            }

            set
            {
                int[][] resized = new int[value][];
                for (int index = 0; index < value; index++)
                {
                    resized[index] = index < this.subMeshes.Length ? this.subMeshes[index] : new int[0];
                }

                this.subMeshes = resized;
            }
        }

        /// <summary>
        /// The box around the vertices, in the mesh's space; setting indices recomputes it.
        /// </summary>
        public Bounds bounds { get; set; }

        /// <summary>
        /// Sets the indices of a sub-mesh and recomputes the bounds.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            int[][] changed = (int[][])this.subMeshes.Clone();
            changed[submesh] = Mesh.Copy(indices);
            this.subMeshes = changed;
            this.RecalculateBounds();
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            this.SetIndices(triangles, MeshTopology.Triangles, submesh);
        }

        public int[] GetIndices(int submesh)
        {
            return (int[])this.subMeshes[submesh].Clone();
        }

        /// <summary>
        /// Drops every vertex array and index.
        /// </summary>
        public void Clear()
        {
            this.vertexArray = new Vector3[0];
            this.normalArray = new Vector3[0];
            this.tangentArray = new Vector4[0];
            this.uvArray = new Vector2[0];
            this.uv2Array = new Vector2[0];
            this.colorArray = new Color[0];
            this.subMeshes = new int[1][] { new int[0] };
            this.bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (this.vertexArray.Length == 0)
            {
                this.bounds = new Bounds();
                return;
            }

            Vector3 min = this.vertexArray[0];
            Vector3 max = this.vertexArray[0];
            foreach (Vector3 vertex in this.vertexArray)
            {
                min = Vector3.Min(min, vertex);
                max = Vector3.Max(max, vertex);
            }

            this.bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>
        /// Each vertex normal is the normalized sum of the normals of the triangles around it, weighted by area.
        /// </summary>
        public void RecalculateNormals()
        {
            Vector3[] sums = new Vector3[this.vertexArray.Length];
            foreach (int[] indices in this.subMeshes)
            {
                for (int index = 0; index + 2 < indices.Length; index += 3)
                {
                    Vector3 a = this.vertexArray[indices[index]];
                    Vector3 face = Vector3.Cross(this.vertexArray[indices[index + 1]] - a, this.vertexArray[indices[index + 2]] - a);
                    sums[indices[index]] += face;
                    sums[indices[index + 1]] += face;
                    sums[indices[index + 2]] += face;
                }
            }

            for (int index = 0; index < sums.Length; index++)
            {
                sums[index] = sums[index].normalized;
            }

            this.normalArray = sums;
        }

        /// <summary>
        /// Makes this mesh of the given sub-meshes, their vertices placed by their matrices when useMatrices is set;
        /// all in one sub-mesh when mergeSubMeshes is set, else one sub-mesh each. Only the positions and indices are
        /// combined: nothing draws the other vertex arrays.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            List<Vector3> newVertices = new List<Vector3>();
            List<int> merged = new List<int>();
            List<int[]> newSubMeshes = new List<int[]>();
            foreach (CombineInstance part in combine)
            {
                if (part.mesh != null)
                {
                    Matrix4x4 matrix = useMatrices ? part.transform : Matrix4x4.identity;
                    int offset = newVertices.Count;
                    foreach (Vector3 vertex in part.mesh.vertexArray)
                    {
                        newVertices.Add(matrix.MultiplyPoint(vertex));
                    }

                    int[] shifted = Array.ConvertAll(part.mesh.subMeshes[part.subMeshIndex], index => index + offset);
                    merged.AddRange(shifted);
                    newSubMeshes.Add(shifted);
                }
            }

            this.Clear();
            this.vertexArray = newVertices.ToArray();
            this.subMeshes = mergeSubMeshes || newSubMeshes.Count == 0 ? new int[1][] { merged.ToArray() } : newSubMeshes.ToArray();
            this.RecalculateBounds();
        }

        private static T[] Copy<T>(T[] source)
        {
            return source == null ? new T[0] : (T[])source.Clone();
        }
    }
}
