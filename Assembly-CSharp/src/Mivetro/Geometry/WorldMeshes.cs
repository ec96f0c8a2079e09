/*
 * Holds the world's mesh list and patch grid counts, and reads and writes them as a tagged binary
 * block: a 'GEOM' tag, a version, a guard, the patch counts, then chunks until '/GEO'. The
 * constants give material type ids, mesh option bits, mesh types and pick-mask bits; WorldData's
 * pick methods test CollidableMeshOptionMask and match sub-mesh masks against the pick bits.
 */
using System.IO;

namespace Mivetro.Geometry
{
    public class WorldMeshes
    {
        public static class EncodingValues
        {
            public static char[] GeometryFourCC = new char[] { 'G', 'E', 'O', 'M' };
            public static char[] GeometryCloseFourCC = new char[] { '/', 'G', 'E', 'O' };
            public static char[] MeshListFourCC = new char[] { 'M', 'E', 'S', 'L' };

            public static int CurrentVersionId = 2;

            public static int Guard = 987654135;

            public static int NoTransitionPlannarMaterialType = 0;
            public static int NoTransitionCliffMaterialType = 1;
            public static int SimpleTransitionPlannarMaterialType = 2;
            public static int SimpleTransitionCliffMaterialType = 3;
            public static int TripleTransitionPlannarMaterialType = 4;
            public static int TripleTransitionCliffMaterialType = 5;
            public static int SeaMaterialType = 6;
            public static int HoleMaterialType = 7;
            public static int RegionLineMaterialType = 8;
            public static int LevelLineMaterialType = 9;
            public static int RiverLineMaterialType = 10;
            public static int RiverMaterialType = 11;

            /// <summary>
            /// Option and pick values are distinct powers of two, so several can be combined in one
            /// mask and tested with &amp;.
            /// </summary>
            public static int CollidableMeshOptionMask = 1;
            public static int ColorContainTerrainIndexMeshOptionMask = 2;
            public static int CastShadowOptionMask = 4;


            public static int MeshTypeTerrain = 1; //< Terrain Mesh
            public static int MeshTypeRegionLine = 2; //< Regions
            public static int MeshTypeLevelLine = 3;
            public static int MeshTypeRiverLine = 4;
            public static int MeshTypeWater = 5;


            public static int PickMaskGround = 1;
            public static int PickMaskHole = 2;
            public static int PickMaskWater = 4;
        }

        public int PatchCountX;
        public int PatchCountY;

        public System.Collections.Generic.List<Mesh> MeshList;

        public WorldMeshes(int patchCountX, int patchCountY)
        {
            PatchCountX = patchCountX;
            PatchCountY = patchCountY;
        }

        public static WorldMeshes LoadFromFile(BinaryReader reader)
        {
            char[] fourCC = null;

            SerializationHelper.DeserializeFourCC(reader, ref fourCC);

            //Version is read but not used
            int version = reader.ReadInt32();
            // Read and discarded, like the guard read after each chunk.
            int guard = reader.ReadInt32();

            int patchCountX = reader.ReadInt32();
            int patchCountY = reader.ReadInt32();

            WorldMeshes result = new WorldMeshes(patchCountX, patchCountY);

            while (true)
            {
                SerializationHelper.DeserializeFourCC(reader, ref fourCC);
                // The close tag breaks before any guard is read, because SaveToFile writes none
                // after it.
                if (SerializationHelper.CompareFourCC(fourCC, EncodingValues.GeometryCloseFourCC))
                {
                    break;
                }
                else if (SerializationHelper.CompareFourCC(fourCC, EncodingValues.MeshListFourCC))
                {
                    result.MeshList = Mesh.DeserializeMeshList(reader);
                }

                // Every chunk other than the close tag is followed by a guard int, matching the
                // guard that SaveToFile writes after the mesh list.
                guard = reader.ReadInt32();
            }

            return result;
        }

        /// <summary>
        /// The quantization bounds are passed unchanged to Mesh.SerializeMeshList.
        /// </summary>
        public void SaveToFile(BinaryWriter writer, Vector3 quantizationBBoxMin, Vector3 quantizationBBoxMax)
        {
            SerializationHelper.SerializeFourCC(writer, EncodingValues.GeometryFourCC);
            writer.Write(EncodingValues.CurrentVersionId);
            writer.Write(EncodingValues.Guard);

            writer.Write(PatchCountX);
            writer.Write(PatchCountY);

            SerializationHelper.SerializeFourCC(writer, EncodingValues.MeshListFourCC);
            Mesh.SerializeMeshList(writer, MeshList, quantizationBBoxMin, quantizationBBoxMax);
            writer.Write(EncodingValues.Guard);

            SerializationHelper.SerializeFourCC(writer, EncodingValues.GeometryCloseFourCC);
        }

        /// <summary>
        /// Seeds the bounds with the first mesh's box and then widens them through AddMeshListBBox,
        /// so MeshList must be loaded and non-empty.
        /// </summary>
        public void GetBoundingBox(ref Vector3 bboxMin, ref Vector3 bboxMax)
        {
            bboxMin = MeshList[0].BBoxMin;
            bboxMax = MeshList[0].BBoxMax;

            Mesh.AddMeshListBBox(MeshList, ref bboxMin, ref bboxMax);
        }
    }
}
