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
        /// Sets the indices of a sub-mesh, checking that each names a vertex, and recomputes the bounds.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            if (submesh < 0 || submesh >= this.subMeshes.Length)
            {
                throw new IndexOutOfRangeException("Failed setting triangles. Submesh index is out of bounds.");
            }

            foreach (int index in indices)
            {
                if (index < 0 || index >= this.vertexArray.Length)
                {
                    throw new ArgumentException("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                }
            }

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
        /// all in one sub-mesh when mergeSubMeshes is set, else one sub-mesh each. A vertex array that a part lacks is
        /// left out of the result, as are the parts' other sub-meshes.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            List<Vector3> newVertices = new List<Vector3>();
            List<Vector3> newNormals = new List<Vector3>();
            List<Vector4> newTangents = new List<Vector4>();
            List<Vector2> newUv = new List<Vector2>();
            List<Vector2> newUv2 = new List<Vector2>();
            List<Color> newColors = new List<Color>();
            List<int[]> newSubMeshes = new List<int[]>();
            bool hasNormals = true, hasTangents = true, hasUv = true, hasUv2 = true, hasColors = true;
            foreach (CombineInstance part in combine)
            {
                Mesh mesh = part.mesh;
                if (mesh == null)
                {
                    continue;
                }

                Matrix4x4 matrix = useMatrices ? part.transform : Matrix4x4.identity;
                Matrix4x4 inverse = matrix.inverse;
                int offset = newVertices.Count;
                foreach (Vector3 vertex in mesh.vertexArray)
                {
                    newVertices.Add(matrix.MultiplyPoint(vertex));
                }

                hasNormals &= mesh.normalArray.Length == mesh.vertexArray.Length;
                hasTangents &= mesh.tangentArray.Length == mesh.vertexArray.Length;
                hasUv &= mesh.uvArray.Length == mesh.vertexArray.Length;
                hasUv2 &= mesh.uv2Array.Length == mesh.vertexArray.Length;
                hasColors &= mesh.colorArray.Length == mesh.vertexArray.Length;
                foreach (Vector3 normal in mesh.normalArray)
                {
                    // Normals go through the transposed inverse, so that scaling keeps them square to the surface.
                    Vector3 moved = new Vector3(
                        inverse.m00 * normal.x + inverse.m10 * normal.y + inverse.m20 * normal.z,
                        inverse.m01 * normal.x + inverse.m11 * normal.y + inverse.m21 * normal.z,
                        inverse.m02 * normal.x + inverse.m12 * normal.y + inverse.m22 * normal.z);
                    newNormals.Add(moved.normalized);
                }

                foreach (Vector4 tangent in mesh.tangentArray)
                {
                    Vector3 direction = matrix.MultiplyVector(tangent).normalized;
                    newTangents.Add(new Vector4(direction.x, direction.y, direction.z, tangent.w));
                }

                newUv.AddRange(mesh.uvArray);
                newUv2.AddRange(mesh.uv2Array);
                newColors.AddRange(mesh.colorArray);
                int[] indices = mesh.subMeshes[part.subMeshIndex];
                int[] shifted = new int[indices.Length];
                for (int index = 0; index < indices.Length; index++)
                {
                    shifted[index] = indices[index] + offset;
                }

                newSubMeshes.Add(shifted);
            }

            this.Clear();
            this.vertexArray = newVertices.ToArray();
            this.normalArray = hasNormals ? newNormals.ToArray() : new Vector3[0];
            this.tangentArray = hasTangents ? newTangents.ToArray() : new Vector4[0];
            this.uvArray = hasUv ? newUv.ToArray() : new Vector2[0];
            this.uv2Array = hasUv2 ? newUv2.ToArray() : new Vector2[0];
            this.colorArray = hasColors ? newColors.ToArray() : new Color[0];
            if (mergeSubMeshes)
            {
                List<int> merged = new List<int>();
                newSubMeshes.ForEach(merged.AddRange);
                this.subMeshes = new int[1][] { merged.ToArray() };
            }
            else if (newSubMeshes.Count > 0)
            {
                this.subMeshes = newSubMeshes.ToArray();
            }

            this.RecalculateBounds();
        }

        private static T[] Copy<T>(T[] source)
        {
            return source == null ? new T[0] : (T[])source.Clone();
        }
    }
}
