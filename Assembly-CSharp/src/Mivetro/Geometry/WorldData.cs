/*
 * Holds world lookup data: cliff and region vertex arrays with their records, water points of
 * interest, a grid that maps 2D XZ positions to mesh sub-parts, and the map's wrap size and
 * bounds. LoadFromFile and SaveToFile move this data through a binary stream of chunks, each
 * opened by a four-character tag, with '/WOD' ending the stream. The pick methods use the sub-part
 * grid to find candidate triangles in a WorldMeshes instance and return the terrain height under a
 * point. They also try the point shifted by CyclicMapSize.X in both directions, so a map that
 * wraps horizontally still gets hits near its edges.
 */
using System.IO;
using System;


namespace Mivetro.Geometry
{
    public class WorldData
    {

        public static class EncodingValues
        {
            /// <summary>
            /// Four-character tags that open each chunk; SaveToFile writes them and LoadFromFile
            /// compares against them to choose how to read what follows.
            /// </summary>
            public static char[] WorldDataFourCC = new char[] { 'W', 'O', 'D', 'A' };
            public static char[] CliffsFourCC = new char[] { 'C', 'L', 'I', 'F' };
            public static char[] SubPartDataFourCC = new char[] { 'S', 'U', 'B', 'P' };
			public static char[] RegionDataFourCC = new char[] { 'R', 'E', 'G', 'I' };
            public static char[] AdditionalDataFourCC = new char[] { 'A', 'D', 'D', 'I' };
            public static char[] WaterPOIFourCC = new char[] { 'W', 'A', 'T', 'P' };

            public static char[] WorldDataCloseFourCC = new char[] { '/', 'W', 'O', 'D' };


			public static int MinCompatibleVersion = 1;
            /// <summary>
            /// Files at this version or later carry a water-POI version int before the POI count;
            /// older files don't, and their POIs are read as water-POI version 0.
            /// </summary>
            public static int FirstVersionWithWaterPOIVersion = 2;

			public static int CurrentVersion = 2;

            /// <summary>
            /// Written between fields of the cliff and sub-part chunks; the loader reads the value
            /// back and discards it, so its only job is to keep both sides reading the same byte
            /// positions.
            /// </summary>
            public static int Guard = 543213;
        }

		//Cliff Data
        public class CliffData
        {
            public int CliffVectorIndex;
            public int CliffCount;
            public byte TerrainTypeId;
			public float Height;
			public int PatchX;
			public int PatchY;

            public CliffData(int cliffVectorIndex, int cliffCount, byte terrainTypeId, float height, int patchX, int patchY)
            {
                CliffVectorIndex = cliffVectorIndex;
                CliffCount = cliffCount;
                TerrainTypeId = terrainTypeId;
				Height = height;
				PatchX = patchX;
				PatchY = patchY;
            }

            /// <summary>
            /// Writes 21 bytes in the order int, int, byte, float, int, int; DeserializeCliffData
            /// reads the same order, so the two must change together.
            /// </summary>
            public static void SerializeCliffData(BinaryWriter writer, CliffData cliffData)
            {
                writer.Write(cliffData.CliffVectorIndex);
                writer.Write(cliffData.CliffCount);
                writer.Write(cliffData.TerrainTypeId);
				writer.Write(cliffData.Height);
				writer.Write(cliffData.PatchX);
				writer.Write(cliffData.PatchY);
            }

            public static CliffData DeserializeCliffData(BinaryReader reader)
            {
                int cliffVectorIndex = reader.ReadInt32();
                int cliffCount = reader.ReadInt32();
                byte terrainTypeId = reader.ReadByte();
				float height = reader.ReadSingle();
				int patchX = reader.ReadInt32();
				int patchY = reader.ReadInt32();

				return new CliffData(cliffVectorIndex, cliffCount, terrainTypeId, height, patchX, patchY);
			}
        }

		//Region Data
		public class RegionData
		{
			public int RegionIndex;
			public int RegionVectorIndex;
			public int RegionVectorCount;

			public RegionData(int regionIndex, int regionVectorIndex, int regionVectorCount)
			{
				RegionIndex = regionIndex;
				RegionVectorIndex = regionVectorIndex;
				RegionVectorCount = regionVectorCount;
			}

			/// <summary>
			/// Writes three ints (12 bytes), in the order that DeserializeRegionData reads them.
			/// </summary>
			public static void SerializeRegionData(BinaryWriter writer, RegionData regionData)
			{
				writer.Write(regionData.RegionIndex);
				writer.Write(regionData.RegionVectorIndex);
				writer.Write(regionData.RegionVectorCount);
			}

			public static RegionData DeserializeRegionData(BinaryReader reader)
			{
				int regionIndex = reader.ReadInt32();
				int regionVectorIndex  = reader.ReadInt32();
				int regionVectorCount  = reader.ReadInt32();

				return new RegionData(regionIndex, regionVectorIndex, regionVectorCount);
			}
		}

        //Water POI Data 
        public class WaterPOIData
        {
			/// <summary>
			/// Written by SaveToFile ahead of the POI list and passed back into
			/// DeserializeWaterPOIData to decide which fields are present.
			/// </summary>
			public static int CurrentVersion = 1;
            public static int MinCompatibleVersion = 0;

            public byte TerrainTypeId;
			public Vector3 Position;
			public Vector3 Direction;
			public Vector3 Size;

            /// <summary>
            /// Values stored in WaterPOIType.
            /// </summary>
            public static int WaterPOIWaterFallTop = 1;
            public static int WaterPOIWaterFallBottom = 2;
            
            //Row and Column were added in at encoding version = 1
            public int Row;
            public int Column;
            public int PatchX;
            public int PatchY;

			public int WaterPOIType;

            //Extra member added in inside the file format, write at version 1.
            public static int FirstVersionWithHexaPosInfo = 1;


            public WaterPOIData(byte terrainTypeId, Vector3 position, Vector3 direction, Vector3 size, int row, int column, int patchX, int patchY, int waterPOIType)
            {
                TerrainTypeId = terrainTypeId;
                Position = position;
				Direction = direction;
				Size = size;

                Row = row;
                Column = column;
                PatchX = patchX;
                PatchY = patchY;

				WaterPOIType = waterPOIType;
            }

			/// <summary>
			/// Always writes Row and Column, which matches CurrentVersion 1; a reader given a
			/// version below FirstVersionWithHexaPosInfo would go out of step with this layout.
			/// </summary>
			public static void SerializeWaterPOIData(BinaryWriter writer, WaterPOIData waterPOI)
			{
                writer.Write(waterPOI.TerrainTypeId);
				Vector3.Serialize(writer, waterPOI.Position);
				Vector3.Serialize(writer, waterPOI.Direction);
				Vector3.Serialize(writer, waterPOI.Size);
                writer.Write(waterPOI.Row);
                writer.Write(waterPOI.Column);
				writer.Write(waterPOI.PatchX);
                writer.Write(waterPOI.PatchY);
				writer.Write(waterPOI.WaterPOIType);
			}

			public static WaterPOIData DeserializeWaterPOIData(BinaryReader reader, int waterPoiVersion)
			{
                byte terrainTypeId = reader.ReadByte();
				Vector3 position = Vector3.Deserialize(reader);
				Vector3 direction = Vector3.Deserialize(reader);
				Vector3 size = Vector3.Deserialize(reader);

                // Left at -1 when the stream predates the row/column fields, so callers can tell
                // that the values are missing.
                int row = -1;
                int column = -1; 

                if (waterPoiVersion >= FirstVersionWithHexaPosInfo)
                {
                    row = reader.ReadInt32();
                    column = reader.ReadInt32();
                }

				int patchX = reader.ReadInt32();
                int patchY = reader.ReadInt32();
				int waterPOIType = reader.ReadInt32();

				return new WaterPOIData(terrainTypeId, position, direction, size, row, column, patchX, patchY, waterPOIType);
			}
        }

        //PosToSubPart Data
        public struct SubPartData
        {
			/// <summary>
			/// A packed 4-byte record naming one sub-part: a mesh in WorldMeshes.MeshList, a
			/// sub-mesh of that mesh, and a part of that sub-mesh.
			/// </summary>
			public short MeshIndex;
			public byte SubMeshIndex;
			public byte SubMeshPartIndex;

            /// <summary>
            /// The casts keep only the low bits, so a meshIndex above 32767 or a sub index above
            /// 255 wraps silently; for example, 256 becomes 0.
            /// </summary>
            public SubPartData(int meshIndex, int subMeshIndex, int subMeshPartIndex)
            {
                MeshIndex = (short)meshIndex;
                SubMeshIndex = (byte)subMeshIndex;
                SubMeshPartIndex = (byte)subMeshPartIndex;
            }

            public static void SerializeSubPartData(BinaryWriter writer, SubPartData cliffData)
            {
                writer.Write(cliffData.MeshIndex);
                writer.Write(cliffData.SubMeshIndex);
                writer.Write(cliffData.SubMeshPartIndex);
            }

            public static SubPartData DeserializeSubPartData(BinaryReader reader)
            {
                short meshIndex = reader.ReadInt16();
                byte subMeshIndex = reader.ReadByte();
                byte subMeshPartIndex = reader.ReadByte();

                return new SubPartData(meshIndex, subMeshIndex, subMeshPartIndex);
            }

            /// <summary>
            /// Gives the same result as operator ==, as a static helper.
            /// </summary>
            public static bool Equals(SubPartData a, SubPartData b)
            {
                return a.MeshIndex == b.MeshIndex && a.SubMeshIndex == b.SubMeshIndex && a.SubMeshPartIndex == b.SubMeshPartIndex;
            }

            public override int GetHashCode()
            {
                // Combines the fields as Mesh*23*23 + Sub*23 + Part; for (1,2,3) the steps are 1,
                // then 1*23+2 = 25, then 25*23+3 = 578.
                int hash = (int)MeshIndex;
                hash = hash * 23 + SubMeshIndex;
                hash = hash * 23 + SubMeshPartIndex;

                return hash;
            }

            public override bool Equals(object obj)
            {
                // Rejects objects of another type before unboxing, then compares field by field
                // through operator ==.
                if (GetType() != obj.GetType())
                    return false;

                return this == (SubPartData)obj;
            }

            public static bool operator == (SubPartData a, SubPartData b)
            {
                return a.MeshIndex == b.MeshIndex && a.SubMeshIndex == b.SubMeshIndex && a.SubMeshPartIndex == b.SubMeshPartIndex;
            }

            public static bool operator != (SubPartData a, SubPartData b)
            {
                return a.MeshIndex != b.MeshIndex || a.SubMeshIndex != b.SubMeshIndex || a.SubMeshPartIndex != b.SubMeshPartIndex;
            }
        }

        public Vector3[] CliffVectors;
		public Vector3[] RegionVectors; //Regions
		public CliffData[] Cliffs;
        public WaterPOIData[] WaterPOIs;
        /// <summary>
        /// Number of grid cells across and down in the position-to-sub-part lookup.
        /// </summary>
        public int SubPartCountWidth; //SubPart 
        public int SubPartCountHeight;
        public Vector2 PosToSubPartBBoxMin;
        public Vector2 PosToSubPartBBoxMax;
        public Vector2 PosToSubPartCellSize;
        /// <summary>
        /// Sub-part records listed cell by cell; PosToSubPartDataIndex gives each cell's slice.
        /// </summary>
        public SubPartData[] PosToSubPartDatas;
        /// <summary>
        /// Offsets into PosToSubPartDatas: cell c owns entries [c] up to [c+1]-1, so the array
        /// needs one entry more than Width*Height.
        /// </summary>
        public int[] PosToSubPartDataIndex;
		public RegionData[] Regions; //Regions

		/// <summary>
		/// Only X is used, as the period by which the pick methods shift a point to handle
		/// horizontal wrap.
		/// </summary>
		public Vector2 CyclicMapSize;

		/// <summary>
		/// The Z components bound the pick positions, which the pick methods clamp to 0.1 inside
		/// this range.
		/// </summary>
		public Vector3 BBoxMin;
		public Vector3 BBoxMax;

		/// <summary>
		/// Reads chunks in whatever order they appear until the close tag, filling only the fields
		/// whose chunks are present; the stream must follow exactly the byte layout that SaveToFile
		/// writes.
		/// </summary>
		public static WorldData LoadFromFile(BinaryReader reader)
        {
            char[] fourCC = null;
          
            // The opening tag is read and not compared; the version that follows only decides
            // whether water-POI chunks carry their own version.
            SerializationHelper.DeserializeFourCC(reader, ref fourCC);

            int version = reader.ReadInt32();

			WorldData result = new WorldData();

            while (true)
            {
                SerializationHelper.DeserializeFourCC(reader, ref fourCC);

                if (SerializationHelper.CompareFourCC(fourCC, EncodingValues.CliffsFourCC))
                {
                    SerializationHelper.DeserializeVector3Array(reader, ref result.CliffVectors);
                    
                    // The guard separates the vector array from the cliff records and is discarded
                    // after reading.
                    int cliffGuard = reader.ReadInt32();

                    int cliffCount = reader.ReadInt32();
                    result.Cliffs = new CliffData[cliffCount];
                    for (int i = 0; i < cliffCount; i++)
                    {
                        result.Cliffs[i] = CliffData.DeserializeCliffData(reader);
                    }
                }
				else if (SerializationHelper.CompareFourCC(fourCC, EncodingValues.SubPartDataFourCC))
				{
						result.SubPartCountWidth = reader.ReadInt32();
						result.SubPartCountHeight = reader.ReadInt32();

                        result.PosToSubPartBBoxMin = Vector2.Deserialize(reader);
						result.PosToSubPartBBoxMax = Vector2.Deserialize(reader);
						result.PosToSubPartCellSize = Vector2.Deserialize(reader);


                        int subPartDataCount = reader.ReadInt32();
                        result.PosToSubPartDatas = new SubPartData[subPartDataCount];
                        for (int i = 0; i < subPartDataCount; i++)
                        {
                            result.PosToSubPartDatas[i] = SubPartData.DeserializeSubPartData(reader);
                        }

						// Guard between the record list and the index array, discarded after
						// reading.
						int guard = reader.ReadInt32();

						SerializationHelper.DeserializeIntArray(reader, ref result.PosToSubPartDataIndex);
                }
				else if (SerializationHelper.CompareFourCC(fourCC, EncodingValues.RegionDataFourCC))
				{
					int regionCount = reader.ReadInt32();
					result.Regions = new RegionData[regionCount];
					for (int i = 0; i < regionCount; i++)
					{
						result.Regions[i] = RegionData.DeserializeRegionData(reader);
					}

					SerializationHelper.DeserializeVector3Array(reader, ref result.RegionVectors);
				}
                else if (SerializationHelper.CompareFourCC(fourCC, EncodingValues.AdditionalDataFourCC))
				{
					// SaveToFile writes 0 here; the value is read only to stay aligned.
					int additionalDataGuard = reader.ReadInt32();
					result.CyclicMapSize = Vector2.Deserialize(reader);
					result.BBoxMin = Vector3.Deserialize(reader);
					result.BBoxMax = Vector3.Deserialize(reader);
				}
				else if (SerializationHelper.CompareFourCC(fourCC, EncodingValues.WaterPOIFourCC))
				{
                    // Stays 0 for files older than FirstVersionWithWaterPOIVersion, which makes
                    // each POI read without row and column.
                    int waterPoiVersion = 0;

                    if (version >= EncodingValues.FirstVersionWithWaterPOIVersion)
                        waterPoiVersion = reader.ReadInt32();

					int waterPOICount = reader.ReadInt32();
					result.WaterPOIs = new WaterPOIData[waterPOICount];
					for (int i = 0; i < waterPOICount; i++)
					{
                        result.WaterPOIs[i] = WaterPOIData.DeserializeWaterPOIData(reader, waterPoiVersion);
					}
                }
                else if (SerializationHelper.CompareFourCC(fourCC, EncodingValues.WorldDataCloseFourCC))
                {
                    // Leaves the loop only on the close tag.
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Writes the header and the additional-data chunk every time, then the cliff, sub-part,
        /// region and water-POI chunks only when their arrays are non-empty, and ends with the
        /// close tag that stops LoadFromFile.
        /// </summary>
        public void SaveToFile(BinaryWriter writer)
        {
            SerializationHelper.SerializeFourCC(writer, EncodingValues.WorldDataFourCC);
            writer.Write(EncodingValues.CurrentVersion);

			SerializationHelper.SerializeFourCC(writer, EncodingValues.AdditionalDataFourCC);
			// A 0 placeholder here instead of EncodingValues.Guard; the loader discards it either
			// way.
			int additionalDataGuard = 0;
			writer.Write(additionalDataGuard);
			Vector2.Serialize(writer, CyclicMapSize);
			Vector3.Serialize(writer, BBoxMin);
			Vector3.Serialize(writer, BBoxMax);

			if (CliffVectors != null && CliffVectors.Length > 0)
            {
                SerializationHelper.SerializeFourCC(writer, EncodingValues.CliffsFourCC);

				// Starts the bounds at the first vector and widens them over every vector; the
				// bounds are passed along with the array to SerializeVector3Array.
				Vector3 bboxMin = CliffVectors[0];
				Vector3 bboxMax = bboxMin;
				
				for (int i = 0; i < CliffVectors.Length; i++)
				{
					bboxMin = Vector3.Min(bboxMin, CliffVectors[i]);
					bboxMax = Vector3.Max(bboxMax, CliffVectors[i]);
				}

                SerializationHelper.SerializeVector3Array(writer, SerializationHelper.EncodingValues.Quantization16BitDeltaEncoding16Bit, ref CliffVectors, bboxMin, bboxMax);

                writer.Write(EncodingValues.Guard);
                writer.Write(Cliffs.Length);
                for (int i = 0; i < Cliffs.Length; i++)
                {
                    CliffData.SerializeCliffData(writer, Cliffs[i]);
                }
            }

            if (PosToSubPartDatas != null && PosToSubPartDatas.Length > 0)
            {
                SerializationHelper.SerializeFourCC(writer, EncodingValues.SubPartDataFourCC);
                writer.Write(SubPartCountWidth);
                writer.Write(SubPartCountHeight);

                Vector2.Serialize(writer, PosToSubPartBBoxMin);
                Vector2.Serialize(writer, PosToSubPartBBoxMax);
                Vector2.Serialize(writer, PosToSubPartCellSize);

                writer.Write(PosToSubPartDatas.Length);
                for (int i = 0; i < PosToSubPartDatas.Length; i++)
                {
                    SubPartData.SerializeSubPartData(writer, PosToSubPartDatas[i]);
                }

                writer.Write(EncodingValues.Guard);
                // The guard goes after the records and before the index array, the same position
                // where LoadFromFile reads it.
                SerializationHelper.SerializeIntArray(writer, SerializationHelper.EncodingValues.Quantization32BitDeltaEncoding8Bit, ref PosToSubPartDataIndex);
            }

            if (Regions != null && Regions.Length > 0)
			{
				SerializationHelper.SerializeFourCC(writer, EncodingValues.RegionDataFourCC);
				writer.Write(Regions.Length);
				for (int i = 0; i < Regions.Length; i++)
				{
					RegionData.SerializeRegionData(writer, Regions[i]);
				}

				// Same min/max pass as for the cliff vectors, computed over RegionVectors before
				// they are encoded.
				Vector3 bboxMin = RegionVectors[0];
				Vector3 bboxMax = bboxMin;
				
				for (int i = 0; i < RegionVectors.Length; i++)
				{
					bboxMax = Vector3.Max(bboxMax, RegionVectors[i]);
					bboxMin = Vector3.Min(bboxMin, RegionVectors[i]);
				}

				SerializationHelper.SerializeVector3Array(writer, SerializationHelper.EncodingValues.Quantization16BitDeltaEncoding16Bit, ref RegionVectors, bboxMin, bboxMax);
			}

			if (WaterPOIs != null && WaterPOIs.Length > 0)
            {
                SerializationHelper.SerializeFourCC(writer, EncodingValues.WaterPOIFourCC);
				
				//Need one pass at least to compile the world so extra 32 bits with current version should not impact performance that much
				writer.Write(WaterPOIData.CurrentVersion);

				writer.Write(WaterPOIs.Length);
				for (int i = 0; i < WaterPOIs.Length; i++)
				{
					WaterPOIData.SerializeWaterPOIData(writer, WaterPOIs[i]);
				}
			}

            SerializationHelper.SerializeFourCC(writer, EncodingValues.WorldDataCloseFourCC);
        }

        // Pick the highest triangle under the point
        public bool VerticalPick(WorldMeshes worldMesh, Vector2 position, ref float height)
        {
            // A mask of 255 accepts every pick bit (ground 1, hole 2, water 4), and firstHit is
            // false, so the highest matching triangle wins.
            int pickMask = 255;

            int resultPickMask = 0;

            return VerticalPick(worldMesh, position, pickMask, false, ref height, ref resultPickMask);
        }

		/// <summary>
		/// Clamps the Z coordinate, then tries the point as given, shifted by +CyclicMapSize.X and
		/// shifted by -CyclicMapSize.X, stopping at the first try that hits. For example, with a
		/// wrap width of 1000, x = -5 falls outside the grid but x = 995 may hit.
		/// </summary>
		public bool VerticalPick(WorldMeshes worldMesh, Vector2 position, int pickMask, bool firstHit, ref float height, ref int resultPickMask)
		{
			// position.Y holds world Z, because the picks work on the XZ plane.
			position.Y = Math.Max(position.Y, BBoxMin.Z + 0.1f);
			position.Y = Math.Min(position.Y, BBoxMax.Z - 0.1f);
			bool hit = VerticalPickNoCyclisme(worldMesh, position, pickMask, firstHit, ref height, ref resultPickMask);
			if (!hit)
				hit = VerticalPickNoCyclisme(worldMesh, position + new Vector2(CyclicMapSize.X, 0), pickMask, firstHit, ref height, ref resultPickMask);
			if (!hit)
				hit = VerticalPickNoCyclisme(worldMesh, position - new Vector2(CyclicMapSize.X, 0), pickMask, firstHit, ref height, ref resultPickMask);

			return hit;
		}


		/// <summary>
		/// Finds the grid cell that holds the point and tests only that cell's sub-parts. It skips
		/// meshes without the collidable bit, sub-meshes whose pick mask doesn't match, and parts
		/// whose XZ box misses the point. For each triangle that contains the point, it takes the
		/// plane height and keeps the highest. height and resultPickMask are written only on a hit.
		/// </summary>
		public bool VerticalPickNoCyclisme(WorldMeshes worldMesh, Vector2 position, int pickMask, bool firstHit, ref float height, ref int resultPickMask)
		{
			Vector3 referenceNormal = Vector3.Zero;
			referenceNormal.Y = 1.0f;

			bool hit = false;
			float hitHeight = float.MinValue;
			int hitPickMask = resultPickMask;

			// Converts to grid coordinates; for example, with min (0,0) and cell size (10,10), the
			// point (25,37) lands in cell column 2, row 3.
			Vector2 subPartFIndex = (position - PosToSubPartBBoxMin) / PosToSubPartCellSize;
			
			int subPartIndex0 = (int)Math.Floor(subPartFIndex.X);
			int subPartIndex1 = (int)Math.Floor(subPartFIndex.Y);

			// A point outside the grid leaves the loop body unrun and returns false.
			if (subPartIndex0 < SubPartCountWidth && subPartIndex1 < SubPartCountHeight && subPartIndex0 >= 0 && subPartIndex1 >= 0)
			{
				int cellId = subPartIndex0 + subPartIndex1 * SubPartCountWidth;
				int cellSubPartListBegin = PosToSubPartDataIndex[cellId];
				// Reads the next cell's start offset as this cell's end, so the slice ends where
				// the next cell begins.
				int cellSubPartListEnd = PosToSubPartDataIndex[cellId + 1];

				for (int i = cellSubPartListBegin; i < cellSubPartListEnd; i++)
				{
					SubPartData subPartData = PosToSubPartDatas[i];

					Mesh mesh = worldMesh.MeshList[subPartData.MeshIndex];
					if ((mesh.OptionMasks & (int)WorldMeshes.EncodingValues.CollidableMeshOptionMask) == 0)
						continue;

					Mesh.SubMesh subMesh = mesh.SubMeshes[subPartData.SubMeshIndex];
					if ((subMesh.PickMask & pickMask) == 0)
						continue;

					// SubPartBBox stores min/max pairs, so part k uses entries 2k and 2k+1, taken
					// as XZ.
					Vector2 subPartBBoxMin = subMesh.SubPartBBox[subPartData.SubMeshPartIndex * 2].XZ();
					Vector2 subPartBBoxMax = subMesh.SubPartBBox[subPartData.SubMeshPartIndex * 2 + 1].XZ();

					bool inBBox = Vector2.InBBox(position, subPartBBoxMin, subPartBBoxMax);
					if (!inBBox)
						continue;

					// SubPartTriangleIndices works as offsets again: part k owns triangles [k] up
					// to [k+1]-1, each read through three consecutive entries of Indices.
					int triangleListBegin = (int)subMesh.SubPartTriangleIndices[subPartData.SubMeshPartIndex];
					int triangleListEnd = (int)subMesh.SubPartTriangleIndices[subPartData.SubMeshPartIndex + 1];
					for (int j = triangleListBegin; j < triangleListEnd; j++)
					{
						Vector3 p0 = mesh.Vertices[subMesh.Indices[j * 3]];
						Vector3 p1 = mesh.Vertices[subMesh.Indices[j * 3 + 1]];
						Vector3 p2 = mesh.Vertices[subMesh.Indices[j * 3 + 2]];

						bool isInTriangle = MathHelper.IsInTriangle2D(position, p0.XZ(), p1.XZ(), p2.XZ());
						if (!isInTriangle)
							continue;

						// referenceNormal (0,1,0) is given as the replacement normal, so a
						// triangle whose cross product can't be normalized is treated as flat.
						Vector3 triangleNormal = Vector3.NormalizeReplaceIfNull(Vector3.Cross(p1 - p0, p2 - p0), referenceNormal);
						Vector2 tempPlaneOrigin2D = position - p0.XZ();
						// (tempPlaneNormal.xz() * tempPlaneOrigin2D + tempPlaneNormal.Y * tempHeightDiff) = 0
						float tempHeightDiff = -Vector2.Dot(triangleNormal.XZ(), tempPlaneOrigin2D) / triangleNormal.Y;

						float resultHeight = p0.Y + tempHeightDiff;
						// Keeps the higher of the earlier hit and this triangle; the triangle's
						// pick mask is stored with it so the caller learns which surface kind won.
						if (hit == false || resultHeight > hitHeight)
						{
							hit = true;
							hitHeight = resultHeight;
							hitPickMask = subMesh.PickMask;
						}

						// With firstHit, the first triangle containing the point is returned,
						// whether or not a higher one exists.
						if (firstHit)
						{
							height = hitHeight;
							resultPickMask = hitPickMask;
							return true;
						}
					}
				}
			}

			if (hit)
			{
				height = hitHeight;
				resultPickMask = hitPickMask;
				return true;
			}
			else
				return false;
		}

        // Pick the highest triangle within the radius
        public bool VerticalPickWithRadius(WorldMeshes worldMesh, Vector2 position, float radius, ref float height)
        {
            // 255 accepts every pick bit.
            int pickMask = 255;

            return VerticalPickWithRadius(worldMesh, position, pickMask, radius, ref height);
        }

		/// <summary>
		/// Clamps Z as VerticalPick does, but always queries all three horizontal shifts and
		/// returns the highest result. Shifts that miss leave float.MinValue, which Math.Max
		/// ignores when at least one shift hits; height is unchanged when none hit.
		/// </summary>
		public bool VerticalPickWithRadius(WorldMeshes worldMesh, Vector2 position, int pickMask, float radius, ref float height)
		{
			position.Y = Math.Max(position.Y, BBoxMin.Z + 0.1f);
			position.Y = Math.Min(position.Y, BBoxMax.Z - 0.1f);

			float height1 = float.MinValue;
			bool hit1 = VerticalPickNoCyclismeWithRadius(worldMesh, position, pickMask, radius, ref height1);

			float height2 = float.MinValue;
			bool hit2 = VerticalPickNoCyclismeWithRadius(worldMesh, position + new Vector2(CyclicMapSize.X, 0), pickMask, radius, ref height2);

			float height3 = float.MinValue;
			bool hit3 = VerticalPickNoCyclismeWithRadius(worldMesh, position - new Vector2(CyclicMapSize.X, 0), pickMask, radius, ref height3);

			bool hit = hit1 || hit2 || hit3;
			if (hit)
			{
				height = Math.Max(Math.Max(height1, height2), height3);
			}

			return hit;
		}

		/// <summary>
		/// Searches the square of half-size radius around the point, over every grid cell it
		/// overlaps. A triangle counts when its 2D distance to the point is below radius, and it
		/// contributes its highest vertex Y, not the plane height at the point. No pick mask is
		/// returned.
		/// </summary>
		public bool VerticalPickNoCyclismeWithRadius(WorldMeshes worldMesh, Vector2 position, int pickMask, float radius, ref float height)
		{
			Vector3 referenceNormal = Vector3.Zero;
			referenceNormal.Y = 1.0f;

			bool hit = false;
			float hitHeight = float.MinValue;

			Vector2 position0 = position - new Vector2(radius, radius);

			Vector2 position1 = position + new Vector2(radius, radius);

			Vector2 subPartFIndex0 = (position0 - PosToSubPartBBoxMin) / PosToSubPartCellSize;
			Vector2 subPartFIndex1 = (position1 - PosToSubPartBBoxMin) / PosToSubPartCellSize;

			// Cell bounds are clamped to the grid; a square lying wholly outside produces a start
			// above the end, so the loops don't run.
			int subPartIndex0_0 = Math.Max(0, (int)Math.Floor(subPartFIndex0.X));
			int subPartIndex0_1 = Math.Max(0, (int)Math.Floor(subPartFIndex0.Y));
			int subPartIndex1_0 = Math.Min(SubPartCountWidth - 1, (int)Math.Floor(subPartFIndex1.X));
			int subPartIndex1_1 = Math.Min(SubPartCountHeight - 1, (int)Math.Floor(subPartFIndex1.Y));

			// The outer loop runs over rows (Y) and the inner one over columns (X).
			for (int subPartRow = subPartIndex0_1; subPartRow <= subPartIndex1_1; subPartRow++)
			{
				for (int subPartColumn = subPartIndex0_0; subPartColumn <= subPartIndex1_0; subPartColumn++)
				{
					// If the same sub-part is listed in several cells it may be visited more than
					// once, which doesn't change the maximum.
					int cellId = subPartColumn + subPartRow * SubPartCountWidth;
					int cellSubPartListBegin = PosToSubPartDataIndex[cellId];
					int cellSubPartListEnd = PosToSubPartDataIndex[cellId + 1];

					for (int i = cellSubPartListBegin; i < cellSubPartListEnd; i++)
					{
						SubPartData subPartData = PosToSubPartDatas[i];

						Mesh mesh = worldMesh.MeshList[subPartData.MeshIndex];
						if ((mesh.OptionMasks & (int)WorldMeshes.EncodingValues.CollidableMeshOptionMask) == 0)
							continue;

						Mesh.SubMesh subMesh = mesh.SubMeshes[subPartData.SubMeshIndex];
						if ((subMesh.PickMask & pickMask) == 0)
							continue;

						Vector2 subPartBBoxMin = subMesh.SubPartBBox[subPartData.SubMeshPartIndex * 2].XZ();
						Vector2 subPartBBoxMax = subMesh.SubPartBBox[subPartData.SubMeshPartIndex * 2 + 1].XZ();

						// An overlap test between the search square and the part's XZ box, not a
						// point containment test.
						bool inBBox = Vector2.BBoxTouch(position0, position1, subPartBBoxMin, subPartBBoxMax);
						if (!inBBox)
							continue;

						int triangleListBegin = (int)subMesh.SubPartTriangleIndices[subPartData.SubMeshPartIndex];
						int triangleListEnd = (int)subMesh.SubPartTriangleIndices[subPartData.SubMeshPartIndex + 1];
						for (int j = triangleListBegin; j < triangleListEnd; j++)
						{
							Vector3 p0 = mesh.Vertices[subMesh.Indices[j * 3]];
							Vector3 p1 = mesh.Vertices[subMesh.Indices[j * 3 + 1]];
							Vector3 p2 = mesh.Vertices[subMesh.Indices[j * 3 + 2]];

							float distanceTriangle2D = MathHelper.DistanceTriangle2D(position, p0.XZ(), p1.XZ(), p2.XZ());

							if (distanceTriangle2D < radius)
							{
								// Using the highest vertex makes the result at least the true
								// surface height anywhere on the triangle.
								float resultHeight = Math.Max(Math.Max(p0.Y, p1.Y), p2.Y);

								if (hit == false || resultHeight > hitHeight)
								{
									hit = true;
									hitHeight = resultHeight;
								}
							}
						}
					}
				}
			}

			if (hit)
			{
				height = hitHeight;
				return true;
			}
			else
				return false;
		}

        /// <summary>
        /// Returns the first triangle in the point's cell that contains it, with its plane height
        /// and its three vertices. Unlike VerticalPick, it doesn't check the collidable bit, pick
        /// masks or part boxes, and it doesn't clamp or wrap the position.
        /// </summary>
        public bool DebugPick(WorldMeshes worldMesh, Vector2 position, ref float height, ref Vector3 trianglePos1, ref Vector3 trianglePos2, ref Vector3 trianglePos3)
        {
            Vector3 referenceNormal = Vector3.Zero;
            referenceNormal.Y = 1.0f;

            Vector2 subPartFIndex = (position - PosToSubPartBBoxMin) / PosToSubPartCellSize;

            int subPartIndex0 = (int)Math.Floor(subPartFIndex.X);
            int subPartIndex1 = (int)Math.Floor(subPartFIndex.Y);
            if (subPartIndex0 < SubPartCountWidth && subPartIndex1 < SubPartCountHeight && subPartIndex0 >= 0 && subPartIndex1 >= 0)
            {
                int cellId = subPartIndex0 + subPartIndex1 * SubPartCountWidth;
                int cellSubPartListBegin = PosToSubPartDataIndex[cellId];
                int cellSubPartListEnd = PosToSubPartDataIndex[cellId + 1];

                for (int i = cellSubPartListBegin; i < cellSubPartListEnd; i++)
                {
                    SubPartData subPartData = PosToSubPartDatas[i];

                    Mesh mesh = worldMesh.MeshList[subPartData.MeshIndex];
                    Mesh.SubMesh subMesh = mesh.SubMeshes[subPartData.SubMeshIndex];

                    int triangleListBegin = (int)subMesh.SubPartTriangleIndices[subPartData.SubMeshPartIndex];
                    int triangleListEnd = (int)subMesh.SubPartTriangleIndices[subPartData.SubMeshPartIndex + 1];
                    for (int j = triangleListBegin; j < triangleListEnd; j++)
                    {
                        Vector3 p0 = mesh.Vertices[subMesh.Indices[j * 3]];
                        Vector3 p1 = mesh.Vertices[subMesh.Indices[j * 3 + 1]];
                        Vector3 p2 = mesh.Vertices[subMesh.Indices[j * 3 + 2]];

                        Vector2 edge0 = (p1 - p0).XZ();
                        Vector2 edge1 = (p2 - p1).XZ();
                        Vector2 edge2 = (p0 - p2).XZ();

                        // A point passes only if all three edge cross products are non-negative,
                        // so only triangles wound one way can match.
                        float testTriangle0 = Vector2.Cross(position - p0.XZ(), edge0);
                        if (testTriangle0 < 0)
                            continue;

                        float testTriangle1 = Vector2.Cross(position - p1.XZ(), edge1);
                        if (testTriangle1 < 0)
                            continue;

                        float testTriangle2 = Vector2.Cross(position - p2.XZ(), edge2);
                        if (testTriangle2 < 0)
                            continue;

                        // All three being zero means a degenerate triangle, which is skipped.
                        if (testTriangle0 == 0 && testTriangle1 == 0 && testTriangle2 == 0)
                            continue;

                        Vector3 triangleNormal = Vector3.NormalizeReplaceIfNull(Vector3.Cross(p1 - p0, p2 - p0), referenceNormal);
                        Vector2 tempPlaneOrigin2D = position - p0.XZ();
                        // (tempPlaneNormal.xz() * tempPlaneOrigin2D + tempPlaneNormal.Y * tempHeightDiff) = 0
                        float tempHeightDiff = -Vector2.Dot(triangleNormal.XZ(), tempPlaneOrigin2D) / triangleNormal.Y;

                        height = p0.Y + tempHeightDiff;
                        trianglePos1 = p0;
                        trianglePos2 = p1;
                        trianglePos3 = p2;

                        return true;
                    }
                }
            }

            return false;
        }
    }

}
