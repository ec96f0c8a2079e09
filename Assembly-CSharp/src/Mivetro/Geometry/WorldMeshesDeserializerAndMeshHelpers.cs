/*
 * Converts meshes between a tagged binary format and in-memory geometry, and copies that geometry
 * into Unity meshes. SerializeMeshList writes a list header, then each mesh as a fixed header
 * followed by optional tagged data blocks. DeserializeMeshList reads the same layout back, using
 * each mesh's own version number to pick which header fields exist and to supply defaults for
 * older data. HxUnityHelper takes a deserialized Mesh and fills a UnityEngine.Mesh, shifting
 * vertices horizontally and remapping color channels when the mesh's option mask says they hold
 * terrain indices. ComputeBoundingBox should run before serialization, because the UV blocks are
 * quantized against the stored UV boxes.
 */
using System.IO;
using System.Collections.Generic;
namespace Mivetro.Geometry
{
    public static class HxUnityHelper
    {
        /// <summary>
        /// Requires Vertices and SubMeshes to be non-null, while Normals, UVs and Colors are
        /// optional. Vertices are assigned first and subMeshCount is set before the SetTriangles
        /// loop, because Unity checks triangle indices against the current vertex count and only
        /// accepts submesh slots below subMeshCount.
        /// </summary>
        public static void ApplyHxGeometryMeshDataToUnityMesh(UnityEngine.Mesh unityMesh, Mivetro.Geometry.Mesh geometryMesh, float offsetX, float offsetZ, byte[] idToIdMap)
        {
            unityMesh.vertices = ConvertHxGeometryVector3ArrayToUnityEngineVector3Array(ref geometryMesh.Vertices, offsetX, offsetZ);
            // Normals pass a zero offset because they are directions, so shifting them like
            // positions would distort them.
            if (geometryMesh.Normals != null) unityMesh.normals = ConvertHxGeometryVector3ArrayToUnityEngineVector3Array(ref geometryMesh.Normals, 0.0f, 0.0f);
            if (geometryMesh.UVs != null) unityMesh.uv = ConvertHxGeometryVector2ArrayToUnityEngineVector2Array(ref geometryMesh.UVs);
            // When the terrain-index bit is set in OptionMasks, the color bytes are treated as
            // ids, and the r, g and b channels are translated through idToIdMap before being
            // scaled.
            if (geometryMesh.Colors != null && (geometryMesh.OptionMasks & WorldMeshes.EncodingValues.ColorContainTerrainIndexMeshOptionMask) != 0)
            {
                unityMesh.colors = ConvertHxGeometryByte4ArrayToUnityEngineColorArrayWithIdToIdMapConversion(ref geometryMesh.Colors, idToIdMap);
            }
            else if (geometryMesh.Colors != null)
            {
                unityMesh.colors = ConvertHxGeometryByte4ArrayToUnityEngineColorArray(ref geometryMesh.Colors);
            }

            unityMesh.subMeshCount = geometryMesh.SubMeshes.Length;
            for (int i = 0; i < geometryMesh.SubMeshes.Length; ++i)
            {
                unityMesh.SetTriangles(geometryMesh.SubMeshes[i].Indices, i);
            }
        }

        /// <summary>
        /// Only X and Z are shifted, and Y is kept. For example, (105, 2, 210) with offsetX 100 and
        /// offsetZ 200 becomes (5, 2, 10).
        /// </summary>
        private static UnityEngine.Vector3 ConvertHxGeometryVector3ToUnityEngineVector3(Vector3 value, float offsetX, float offsetZ)
        {
            UnityEngine.Vector3 unityEngineVector3 = new UnityEngine.Vector3(value.X - offsetX, value.Y, value.Z - offsetZ);
            return unityEngineVector3;
        }

        private static UnityEngine.Vector2 ConvertHxGeometryVector2ToUnityEngineVector2(Vector2 value)
        {
            UnityEngine.Vector2 unityEngineVector2 = new UnityEngine.Vector2(value.X, value.Y);
            return unityEngineVector2;
        }

        /// <summary>
        /// Each byte channel is divided by 255 to give Unity's 0..1 range. For example, 255 gives
        /// 1.0 and 128 gives about 0.502.
        /// </summary>
        private static UnityEngine.Color ConvertHxGeometryByte4ToUnityEngineColor(Byte4 value)
        {
            UnityEngine.Color unityEngineColor = new UnityEngine.Color();
            unityEngineColor.r = value.X / 255.0f;
            unityEngineColor.g = value.Y / 255.0f;
            unityEngineColor.b = value.Z / 255.0f;
            unityEngineColor.a = value.W / 255.0f;
            return unityEngineColor;
        }

        /// <summary>
        /// The r, g and b bytes are used as indices into idToIdMap, so the map needs an entry for
        /// every byte value that occurs. A map of 256 entries covers any byte. Alpha is not
        /// remapped. For example, X = 3 with idToIdMap[3] = 7 gives r = 7/255 ≈ 0.0275.
        /// </summary>
        private static UnityEngine.Color ConvertHxGeometryByte4ToUnityEngineColorWithIdToIdMapConversion(Byte4 value, byte[] idToIdMap)
        {
            UnityEngine.Color unityEngineColor = new UnityEngine.Color();
            unityEngineColor.r = idToIdMap[value.X] / 255.0f;
            unityEngineColor.g = idToIdMap[value.Y] / 255.0f;
            unityEngineColor.b = idToIdMap[value.Z] / 255.0f;
            unityEngineColor.a = value.W / 255.0f;
            return unityEngineColor;
        }

        /// <summary>
        /// Each converter allocates a new Unity array of the same length and converts element by
        /// element, so an empty source gives an empty result. The ref parameter is only read.
        /// </summary>
        private static UnityEngine.Vector3[] ConvertHxGeometryVector3ArrayToUnityEngineVector3Array(ref Vector3[] array, float offsetX, float offsetZ)
        {
            UnityEngine.Vector3[] unityEngineArray = new UnityEngine.Vector3[array.Length];
            for (int i = 0; i < array.Length; ++i)
            {
                unityEngineArray[i] = ConvertHxGeometryVector3ToUnityEngineVector3(array[i], offsetX, offsetZ);
            }
            return unityEngineArray;
        }

        private static UnityEngine.Vector2[] ConvertHxGeometryVector2ArrayToUnityEngineVector2Array(ref Vector2[] array)
        {
            UnityEngine.Vector2[] unityEngineArray = new UnityEngine.Vector2[array.Length];
            for (int i = 0; i < array.Length; ++i)
            {
                unityEngineArray[i] = ConvertHxGeometryVector2ToUnityEngineVector2(array[i]);
            }
            return unityEngineArray;
        }

        private static UnityEngine.Color[] ConvertHxGeometryByte4ArrayToUnityEngineColorArrayWithIdToIdMapConversion(ref Byte4[] array, byte[] idToIdMap)
        {
            UnityEngine.Color[] unityEngineArray = new UnityEngine.Color[array.Length];
            for (int i = 0; i < array.Length; ++i)
            {
                unityEngineArray[i] = ConvertHxGeometryByte4ToUnityEngineColorWithIdToIdMapConversion(array[i], idToIdMap);
            }
            return unityEngineArray;
        }

        private static UnityEngine.Color[] ConvertHxGeometryByte4ArrayToUnityEngineColorArray(ref Byte4[] array)
        {
            UnityEngine.Color[] unityEngineArray = new UnityEngine.Color[array.Length];
            for (int i = 0; i < array.Length; ++i)
            {
                unityEngineArray[i] = ConvertHxGeometryByte4ToUnityEngineColor(array[i]);
            }
            return unityEngineArray;
        }
    }

    /// <summary>
    /// Use to create a generic mesh.
    /// </summary>
    public class Mesh
    {
        /// <summary>
        /// Holds the four-character tags that mark each section of the stream, plus the version
        /// thresholds. A reader accepts a header field only when the mesh's stored version is at
        /// least the matching threshold.
        /// </summary>
        private static class EncodingValues
        {
            public static char[] OneMeshFourCC = { 'M', 'E', 'S', 'H' };
            public static char[] OneMeshCloseFourCC = { '/', 'M', 'E', 'S' };
            public static char[] MeshesFourCC = { 'L', 'M', 'E', 'S' };
            public static char[] MeshesCloseFourCC = { '/', 'L', 'M', 'E' };
            public static char[] PosFourCC = { 'P', 'O', 'S', ' ' };
            public static char[] NormalFourCC = { 'N', 'O', 'R', 'M' };
            public static char[] UVFourCC = { 'U', 'V', ' ', ' ' };
            public static char[] UV2FourCC = { 'U', 'V', '2', ' ' };
            public static char[] ColorFourCC = { 'C', 'O', 'L', 'O' };
            public static char[] SubMeshesFourCC = { 'S', 'U', 'B', 'S' };
            public static char[] OneSubMeshFourCC = { 'S', 'U', 'B', 'M' };
            public static char[] IndicesFourCC = { 'I', 'N', 'D', 'I' };

            public static int MinVersionIdWithUV2 = 2;
            public static int MinVersionIdWithOptionMasks = 3;
            public static int MinVersionIdWithName = 4;
            public static int MinVersionIdWithType = 4;
            public static int MinVersionIdWithSubMeshPickMask = 5;
            public static int MinSupportedVersionId = 1;
            /// <summary>
            /// SerializeMesh always writes this version and every gated field, so newly written
            /// data passes every threshold check in DeserializeMesh and DeserializeSubMesh.
            /// </summary>
            public static int CurrentVersionId = 5;
            /// <summary>
            /// This value is written after the list version and again after every mesh, which
            /// places it between consecutive mesh records in the stream.
            /// </summary>
            public static int Guard = 0x1508D9;
        }

        /// <summary>
        /// Need to know the boundsng box of a list of mesh ie: parts.
        /// </summary>
        public static void AddMeshListBBox(List<Mesh> meshes, ref Vector3 bboxMin, ref Vector3 bboxMax)
        {
            int i;
            for (i = 0; i < meshes.Count; ++i)
            {
                bboxMin = Vector3.Min(meshes[i].BBoxMin, bboxMin);
                bboxMax = Vector3.Max(meshes[i].BBoxMax, bboxMax);
            }
        }

        /// <summary>
        /// Serialize a mesh list.
        /// </summary>
        public static void SerializeMeshList(BinaryWriter writer, List<Mesh> meshes, Vector3 quantizationBoxMin, Vector3 quantizationBoxMax)
        {
            SerializationHelper.SerializeFourCC(writer, EncodingValues.MeshesFourCC);

            writer.Write(Mesh.EncodingValues.CurrentVersionId);

            writer.Write(Mesh.EncodingValues.Guard);

            writer.Write(meshes.Count);

            for (int i = 0; i < meshes.Count; ++i)
            {
                SerializeMesh(writer, meshes[i], quantizationBoxMin, quantizationBoxMax);
                writer.Write(Mesh.EncodingValues.Guard);
            }

            SerializationHelper.SerializeFourCC(writer, EncodingValues.MeshesCloseFourCC);
        }

        /// <summary>
        /// Deserialize a mesh list.
        /// </summary>
        public static List<Mesh> DeserializeMeshList(BinaryReader reader)
        {
            char[] fourCC = null;
            SerializationHelper.DeserializeFourCC(reader, ref fourCC);
            int versionId = reader.ReadInt32();
            int guard = reader.ReadInt32();

            int meshCount = reader.ReadInt32();
            List<Mesh> meshes = new List<Mesh>();
            for (int i = 0; i < meshCount; ++i)
            {
                meshes.Add(DeserializeMesh(reader));
                // Consumes the guard written after each mesh so that the next read starts at the
                // next mesh tag.
                guard = reader.ReadInt32();
            }
            SerializationHelper.DeserializeFourCC(reader, ref fourCC);

            return meshes;
        }

        /// <summary>
        /// Update BBox vertex and uv.
        /// </summary>
        public void ComputeBoundingBox()
        {
            BBoxMin = Vertices[0];
            BBoxMax = Vertices[0];
            foreach (Vector3 v in Vertices)
            {
                BBoxMin = Vector3.Min(v, BBoxMin);
                BBoxMax = Vector3.Max(v, BBoxMax);
            }

            if (UVs != null && UVs.Length > 0)
            {
                UVBBoxMin = UVs[0];
                UVBBoxMax = UVs[0];
                foreach (Vector2 v in UVs)
                {
                    UVBBoxMin = Vector2.Min(v, UVBBoxMin);
                    UVBBoxMax = Vector2.Max(v, UVBBoxMax);
                }
            }

            if (UV2s != null && UV2s.Length > 0)
            {
                UV2BBoxMin = UV2s[0];
                UV2BBoxMax = UV2s[0];
                foreach (Vector2 v in UV2s)
                {
                    UV2BBoxMin = Vector2.Min(v, UV2BBoxMin);
                    UV2BBoxMax = Vector2.Max(v, UV2BBoxMax);
                }
            }
        }

        /// <summary>
        /// Header fields come in a fixed order: tag, version, optional name and type, position and
        /// UV boxes, the UV2 boxes only from version 2, then option masks, the dequantization box
        /// and the patch coordinates. After that, tagged blocks are read in whatever order they
        /// appear until the closing mesh tag.
        /// </summary>
        private static Mesh DeserializeMesh(BinaryReader reader)
        {
            Mesh meshData = new Mesh();

            //Start
            char[] fourCC = new char[] { ' ', ' ', ' ', ' ' };
            SerializationHelper.DeserializeFourCC(reader, ref fourCC);
            int currentVersionId = reader.ReadInt32();

            if (currentVersionId >= EncodingValues.MinVersionIdWithName)
            {
                meshData.Name = reader.ReadString();
            }
            else
            {
                // Data older than the name threshold carries no name, so a placeholder is assigned
                // instead.
                meshData.Name = "undefined";
            }

            if (currentVersionId >= EncodingValues.MinVersionIdWithType)
            {
                meshData.MeshType = reader.ReadInt32();
            }
            else
            {
                meshData.MeshType = 1;
            }

            meshData.BBoxMin = Vector3.Deserialize(reader);
            meshData.BBoxMax = Vector3.Deserialize(reader);
            meshData.UVBBoxMin = Vector2.Deserialize(reader);
            meshData.UVBBoxMax = Vector2.Deserialize(reader);

            // Below version 2 the UV2 boxes are absent from the stream, and the fields keep their
            // default values.
            if (currentVersionId >= EncodingValues.MinVersionIdWithUV2)
            {
                meshData.UV2BBoxMin = Vector2.Deserialize(reader);
                meshData.UV2BBoxMax = Vector2.Deserialize(reader);
            }

            if (currentVersionId >= EncodingValues.MinVersionIdWithOptionMasks)
            {
                meshData.OptionMasks = reader.ReadInt32();
            }
            else
            {
                // Data older than the option-mask threshold is treated as both collidable and
                // having terrain-index colors. That makes HxUnityHelper remap its colors through
                // idToIdMap.
                meshData.OptionMasks = WorldMeshes.EncodingValues.CollidableMeshOptionMask | WorldMeshes.EncodingValues.ColorContainTerrainIndexMeshOptionMask;
            }

            // The box is read here only so it can be passed on to each submesh. Vertex blocks are
            // read without it.
            Vector3 dequantizationBoxMin = Vector3.Deserialize(reader);
            Vector3 dequantizationBoxMax = Vector3.Deserialize(reader);

            meshData.PatchX = reader.ReadInt32();
            meshData.PatchY = reader.ReadInt32();

            // Any array whose tag never appears stays null, which matches SerializeMesh skipping
            // null arrays. The loop ends only on the closing mesh tag.
            while (true)
            {
                SerializationHelper.DeserializeFourCC(reader, ref fourCC);

                if (SerializationHelper.CompareFourCC(fourCC, EncodingValues.OneMeshCloseFourCC))
                {
                    break;
                }
                else if (SerializationHelper.CompareFourCC(fourCC, EncodingValues.PosFourCC))
                {
                    SerializationHelper.DeserializeVector3Array(reader, ref meshData.Vertices);
                }
                else if (SerializationHelper.CompareFourCC(fourCC, EncodingValues.NormalFourCC))
                {
                    SerializationHelper.DeserializeVector3Array(reader, ref meshData.Normals);
                }
                else if (SerializationHelper.CompareFourCC(fourCC, EncodingValues.UVFourCC))
                {
                    SerializationHelper.DeserializeVector2Array(reader, ref meshData.UVs);
                }
                else if (SerializationHelper.CompareFourCC(fourCC, EncodingValues.UV2FourCC))
                {
                    SerializationHelper.DeserializeVector2Array(reader, ref meshData.UV2s);
                }
                else if (SerializationHelper.CompareFourCC(fourCC, EncodingValues.ColorFourCC))
                {
                    SerializationHelper.DeserializeByte4Array(reader, ref meshData.Colors);
                }
                else if (SerializationHelper.CompareFourCC(fourCC, EncodingValues.SubMeshesFourCC))
                {
                    int subMeshesCount = reader.ReadInt32();
                    // The array is sized from the stored count, and each submesh is read using
                    // this mesh's version, not the list version.
                    meshData.SubMeshes = new SubMesh[subMeshesCount];
                    for (int i = 0; i < subMeshesCount; ++i)
                    {
                        meshData.SubMeshes[i] = SubMesh.DeserializeSubMesh(reader, currentVersionId, dequantizationBoxMin, dequantizationBoxMax);
                    }
                }
            }

            return meshData;
        }

        /// <summary>
        /// Each block's quantization range sets how values are packed. Positions use the shared box
        /// at 16 bits, normals use the fixed [-1, 1] cube at 8 bits, and UVs use the mesh's own UV
        /// boxes. So the stored boxes must enclose the data, which ComputeBoundingBox provides.
        /// </summary>
        private static void SerializeMesh(BinaryWriter writer, Mesh mesh, Vector3 quantizationBoxMin, Vector3 quantizationBoxMax)
        {
            //Start
            SerializationHelper.SerializeFourCC(writer, Mesh.EncodingValues.OneMeshFourCC);

            writer.Write(EncodingValues.CurrentVersionId);

            writer.Write(mesh.Name);

            writer.Write(mesh.MeshType);

            Vector3.Serialize(writer, mesh.BBoxMin);
            Vector3.Serialize(writer, mesh.BBoxMax);
            Vector2.Serialize(writer, mesh.UVBBoxMin);
            Vector2.Serialize(writer, mesh.UVBBoxMax);
            // UV2 boxes are written even when UV2s is null, because readers at version 2 or above
            // always expect them in the header.
            Vector2.Serialize(writer, mesh.UV2BBoxMin);
            Vector2.Serialize(writer, mesh.UV2BBoxMax);

            writer.Write(mesh.OptionMasks);

            Vector3.Serialize(writer, quantizationBoxMin);
            Vector3.Serialize(writer, quantizationBoxMax);

            writer.Write(mesh.PatchX);
            writer.Write(mesh.PatchY);

            // A null array produces no tag and no data, and the reader then leaves the matching
            // field null.
            if (mesh.Vertices != null)
            {
                SerializationHelper.SerializeFourCC(writer, EncodingValues.PosFourCC);
                SerializationHelper.SerializeVector3Array(writer, SerializationHelper.EncodingValues.Quantization16BitDeltaEncoding16Bit, ref mesh.Vertices, quantizationBoxMin, quantizationBoxMax);
            }
            if (mesh.Normals != null)
            {
                SerializationHelper.SerializeFourCC(writer, EncodingValues.NormalFourCC);
                SerializationHelper.SerializeVector3Array(writer, SerializationHelper.EncodingValues.Quantization8BitDeltaEncoding8Bit, ref mesh.Normals, new Vector3(-1.0f, -1.0f, -1.0f), new Vector3(1.0f, 1.0f, 1.0f));
            }
            if (mesh.UVs != null)
            {
                SerializationHelper.SerializeFourCC(writer, EncodingValues.UVFourCC);
                SerializationHelper.SerializeVector2Array(writer, SerializationHelper.EncodingValues.Quantization16BitDeltaEncoding16Bit, ref mesh.UVs, mesh.UVBBoxMin, mesh.UVBBoxMax);
            }
            if (mesh.UV2s != null)
            {
                SerializationHelper.SerializeFourCC(writer, EncodingValues.UV2FourCC);
                SerializationHelper.SerializeVector2Array(writer, SerializationHelper.EncodingValues.Quantization16BitDeltaEncoding16Bit, ref mesh.UV2s, mesh.UV2BBoxMin, mesh.UV2BBoxMax);
            }
            if (mesh.Colors != null)
            {
                SerializationHelper.SerializeFourCC(writer, EncodingValues.ColorFourCC);
                SerializationHelper.SerializeByte4Array(writer, SerializationHelper.EncodingValues.Quantization8BitDeltaEncoding8Bit, ref mesh.Colors);
            }
            if (mesh.SubMeshes != null)
            {
                SerializationHelper.SerializeFourCC(writer, EncodingValues.SubMeshesFourCC);
                // The count is written before the submeshes so that DeserializeMesh can allocate
                // the array before reading them.
                writer.Write(mesh.SubMeshes.Length);
                for (int i = 0; i < mesh.SubMeshes.Length; ++i)
                {
                    SubMesh.SerializeSubMesh(writer, mesh.SubMeshes[i], quantizationBoxMin, quantizationBoxMax);
                }
            }

            //End
            SerializationHelper.SerializeFourCC(writer, EncodingValues.OneMeshCloseFourCC);
        }

        /// <summary>
        /// Holds one material's triangle index list, along with per-part bounding boxes and
        /// triangle indices that are saved and loaded together with it.
        /// </summary>
        public class SubMesh
        {
            public int MaterialType;
            public int PickMask;
            public int[] Indices;
            public Vector3[] SubPartBBox;
            public int[] SubPartTriangleIndices;

            public SubMesh(int materialType, int pickMask, int[] indices, Vector3[] subPartBBox, int[] subPartTriangleIndices)
            {
                MaterialType = materialType;
                Indices = indices;
                SubPartBBox = subPartBBox;
                SubPartTriangleIndices = subPartTriangleIndices;
                PickMask = pickMask;
            }

            /// <summary>
            /// Used only during deserialization. It leaves the arrays null so that the
            /// SerializationHelper reads can fill them by reference.
            /// </summary>
            private SubMesh(int materialType, int pickMask)
            {
                MaterialType = materialType;
                PickMask = pickMask;
                Indices = null;
            }

            /// <summary>
            /// Writes the tag, material type, pick mask, then three arrays in a fixed order.
            /// SubPartBBox is quantized against the same box as the mesh vertices.
            /// </summary>
            public static void SerializeSubMesh(BinaryWriter writer, SubMesh subMesh, Vector3 quantizationBoxMin, Vector3 quantizationBoxMax)
            {
                SerializationHelper.SerializeFourCC(writer, EncodingValues.OneSubMeshFourCC);
                writer.Write(subMesh.MaterialType);
                writer.Write(subMesh.PickMask);
                SerializationHelper.SerializeIntArray(writer, SerializationHelper.EncodingValues.Quantization16BitDeltaEncoding16Bit, ref subMesh.Indices);
                SerializationHelper.SerializeVector3Array(writer, SerializationHelper.EncodingValues.Quantization16BitDeltaEncoding16Bit, ref subMesh.SubPartBBox, quantizationBoxMin, quantizationBoxMax);
                SerializationHelper.SerializeIntArray(writer, SerializationHelper.EncodingValues.Quantization16BitDeltaEncoding8Bit, ref subMesh.SubPartTriangleIndices);
            }

            /// <summary>
            /// Reads fields in the same order SerializeSubMesh writes them. The tag is read only to
            /// advance the stream.
            /// </summary>
            public static SubMesh DeserializeSubMesh(BinaryReader reader, int versionId, Vector3 quantizationBoxMin, Vector3 quantizationBoxMax)
            {
                char[] fourCC = new char[] { ' ', ' ', ' ', ' ' };

                SerializationHelper.DeserializeFourCC(reader, ref fourCC);

                int materialType = reader.ReadInt32();
                int pickMask = 0;
                if (versionId >= EncodingValues.MinVersionIdWithSubMeshPickMask)
                {
                    pickMask = reader.ReadInt32();
                }
                else
                {
                    // Data older than the pick-mask threshold has no stored mask, so it defaults
                    // to 1.
                    pickMask = 1;
                }
                SubMesh subMeshData = new SubMesh(materialType, pickMask);
                SerializationHelper.DeserializeIntArray(reader, ref subMeshData.Indices);
                SerializationHelper.DeserializeVector3Array(reader, ref subMeshData.SubPartBBox);
                SerializationHelper.DeserializeIntArray(reader, ref subMeshData.SubPartTriangleIndices);

                return subMeshData;
            }
        }

        public int[] VerticesFaceIndex;

        /// <summary>
        /// These array fields are passed by ref to SerializationHelper, which reads into them and
        /// writes from them directly.
        /// </summary>
        public Vector3[] Vertices;

        public Vector3[] Normals;

        public Vector2[] UVs;

        public Vector2[] UV2s;

        public Byte4[] Colors;

        public SubMesh[] SubMeshes;

        /// <summary>
        /// In SerializeMesh and SerializeSubMesh these boxes are written as header values, while
        /// the shared quantization box passed in is what sets the packing range for vertices and
        /// SubPartBBox.
        /// </summary>
        public Vector3 BBoxMin;
        public Vector3 BBoxMax;

        public Vector2 UVBBoxMin;
        public Vector2 UVBBoxMax;

        public Vector2 UV2BBoxMin;
        public Vector2 UV2BBoxMax;

        /// <summary>
        /// Stored as plain integers in the mesh header and restored unchanged on load.
        /// </summary>
        public int PatchX;
        public int PatchY;

        public int MeshType;
        /// <summary>
        /// A bit set tested against WorldMeshes.EncodingValues masks. HxUnityHelper uses the
        /// terrain-index bit to choose how colors are converted.
        /// </summary>
        public int OptionMasks;

        /// <summary>
        /// Written with BinaryWriter.Write(string), so it must be non-null when serialized, and it
        /// is read back with ReadString.
        /// </summary>
        public string Name;
    }
}
