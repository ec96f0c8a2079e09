// Stand-in world generator (see Program.cs): the world's geometry, written with the game's own Mivetro.Geometry
// classes (linked from Assembly-CSharp/src/Mivetro/Geometry) in the formats of WorldMeshes.SaveToFile and
// WorldData.SaveToFile. Each tile is a flat hexagon (radius 1, pointy top, the game's layout: centre x = 2a column + a,
// plus a on odd rows, z = 1.5 row + 1) at the height of its relief times 0.3; one terrain mesh a patch of 10x10 tiles,
// land and sea in two submeshes (ground and water picks), the vertex colour's X the tile's terrain index; the terrain
// data holds the world's box, its width for the wrap and the grid (one cell a patch) of the mesh parts over each cell.
// A patch's region lines (one mesh) run along the edges between tiles of two land regions, its level lines (one mesh, a
// flat ribbon an edge, on the higher tile) along the edges between two elevations, its river line (one mesh) from the
// centre of each river tile to the edges it shares with the tiles before and after it on the river's course (the last
// one its mouth, in the sea); the cliffs (one segment an edge, at the foot) run along the edges of the mountains above
// lower land, and where the river falls over one, two water points stand on the edge: the waterfall's top and bottom.
using System;
using System.Collections.Generic;
using System.IO;
using Mivetro.Geometry;

namespace WorldGenerator
{
    public static class GeometryMaker
    {
        public const int PatchSize = 10;

        public const float ElevationHeight = 0.3f;

        public const float RiverHalfWidth = 0.15f;

        private static readonly float Apothem = (float)Math.Cos(Math.PI / 6.0);

        public static void Make(int columns, int rows, byte[] terrain, sbyte[] relief, short[] regions, List<int> riverCourse, byte ocean, byte mountain, out byte[] meshesFile, out byte[] dataFile)
        {
            Func<int, int, bool> isCliff = (high, low) => terrain[high] == mountain && terrain[low] != ocean && relief[low] < relief[high];
            Func<int, Vector3> centre = tile => Centre(tile / columns, tile % columns, relief[tile] * ElevationHeight);
            int patchColumns = (columns + PatchSize - 1) / PatchSize;
            int patchRows = (rows + PatchSize - 1) / PatchSize;
            WorldMeshes worldMeshes = new WorldMeshes(patchColumns, patchRows);
            worldMeshes.MeshList = new List<Mesh>();
            for (int patchRow = 0; patchRow < patchRows; patchRow++)
            {
                for (int patchColumn = 0; patchColumn < patchColumns; patchColumn++)
                {
                    worldMeshes.MeshList.Add(MakePatchMesh(columns, rows, terrain, relief, ocean, patchRow, patchColumn));
                }
            }

            List<Vector3> cliffVectors = new List<Vector3>();
            List<WorldData.CliffData> cliffs = new List<WorldData.CliffData>();
            List<WorldData.WaterPOIData> waterPOIs = new List<WorldData.WaterPOIData>();
            for (int patchRow = 0; patchRow < patchRows; patchRow++)
            {
                for (int patchColumn = 0; patchColumn < patchColumns; patchColumn++)
                {
                    List<Vector3> strips = new List<Vector3>();
                    List<Vector3> levels = new List<Vector3>();
                    List<Vector3> river = new List<Vector3>();
                    foreach (int[] edge in Edges(columns, rows, patchRow, patchColumn))
                    {
                        Vector3[] corners = Corners(edge[0] / columns, edge[0] % columns, edge[2], Math.Min(relief[edge[0]], relief[edge[1]]) * ElevationHeight);
                        if (regions[edge[0]] != 0 && regions[edge[1]] != 0 && regions[edge[0]] < regions[edge[1]])
                        {
                            strips.AddRange(new[] { corners[0], corners[1], corners[0] + new Vector3(0f, 0.1f, 0f), corners[1] + new Vector3(0f, 0.1f, 0f) });
                        }

                        if (relief[edge[1]] < relief[edge[0]])
                        {
                            Vector3[] top = Corners(edge[0] / columns, edge[0] % columns, edge[2], relief[edge[0]] * ElevationHeight);
                            levels.AddRange(Ribbon(top[0], top[1], 0.05f));
                        }

                        if (isCliff(edge[0], edge[1]))
                        {
                            cliffs.Add(new WorldData.CliffData(cliffVectors.Count, 1, terrain[edge[0]], (relief[edge[0]] - relief[edge[1]]) * ElevationHeight, patchColumn, patchRow));
                            cliffVectors.AddRange(corners);
                        }
                    }

                    // Each step of the river: the half on this patch's tile, and the waterfall's end there where it falls.
                    for (int step = 0; step + 1 < riverCourse.Count; step++)
                    {
                        int[] tiles = { riverCourse[step], riverCourse[step + 1] };
                        Vector3 middle = (centre(tiles[0]) + centre(tiles[1])) * 0.5f;
                        for (int end = 0; end < 2; end++)
                        {
                            int tile = tiles[end];
                            if (tile / columns / PatchSize != patchRow || tile % columns / PatchSize != patchColumn)
                            {
                                continue;
                            }

                            Vector3 edge = new Vector3(middle.X, centre(tile).Y, middle.Z);
                            river.AddRange(Ribbon(centre(tile), edge, RiverHalfWidth));
                            if (isCliff(tiles[0], tiles[1]))
                            {
                                Vector3 direction = Vector3.Normalize(new Vector3(middle.X - centre(tiles[0]).X, 0f, middle.Z - centre(tiles[0]).Z));
                                Vector3 size = new Vector3(RiverHalfWidth * 2f, centre(tiles[0]).Y - centre(tiles[1]).Y, 0f);
                                waterPOIs.Add(new WorldData.WaterPOIData(terrain[tiles[0]], edge, direction, size, tile / columns, tile % columns, patchColumn, patchRow, end == 0 ? WorldData.WaterPOIData.WaterPOIWaterFallTop : WorldData.WaterPOIData.WaterPOIWaterFallBottom));
                            }
                        }
                    }

                    string name = string.Format("_{0}_{1}", patchRow, patchColumn);
                    MakeLines(worldMeshes, "RegionLines" + name, WorldMeshes.EncodingValues.MeshTypeRegionLine, WorldMeshes.EncodingValues.RegionLineMaterialType, strips, patchRow, patchColumn);
                    MakeLines(worldMeshes, "LevelLines" + name, WorldMeshes.EncodingValues.MeshTypeLevelLine, WorldMeshes.EncodingValues.LevelLineMaterialType, levels, patchRow, patchColumn);
                    MakeLines(worldMeshes, "RiverLine" + name, WorldMeshes.EncodingValues.MeshTypeRiverLine, WorldMeshes.EncodingValues.RiverLineMaterialType, river, patchRow, patchColumn);
                }
            }

            Vector3 boxMin = Vector3.Zero;
            Vector3 boxMax = Vector3.Zero;
            worldMeshes.GetBoundingBox(ref boxMin, ref boxMax);
            WorldData worldData = new WorldData();
            worldData.CyclicMapSize = new Vector2(columns * Apothem * 2f, rows * 1.5f);
            worldData.BBoxMin = boxMin;
            worldData.BBoxMax = boxMax;
            FillSubPartGrid(worldData, worldMeshes, patchColumns * PatchSize * Apothem * 2f, patchRows * PatchSize * 1.5f);
            worldData.CliffVectors = cliffVectors.ToArray();
            worldData.Cliffs = cliffs.ToArray();
            worldData.WaterPOIs = waterPOIs.ToArray();

            meshesFile = Write(writer => worldMeshes.SaveToFile(writer, boxMin, boxMax));
            dataFile = Write(writer => worldData.SaveToFile(writer));
        }

        private static Mesh MakePatchMesh(int columns, int rows, byte[] terrain, sbyte[] relief, byte ocean, int patchRow, int patchColumn)
        {
            List<Vector3> vertices = new List<Vector3>();
            List<Byte4> colors = new List<Byte4>();
            List<int>[] indices = { new List<int>(), new List<int>() };
            for (int row = patchRow * PatchSize; row < Math.Min(rows, (patchRow + 1) * PatchSize); row++)
            {
                for (int column = patchColumn * PatchSize; column < Math.Min(columns, (patchColumn + 1) * PatchSize); column++)
                {
                    int tile = row * columns + column;
                    float y = relief[tile] * ElevationHeight;
                    int centre = vertices.Count;
                    vertices.Add(Centre(row, column, y));
                    for (int corner = 0; corner < 6; corner++)
                    {
                        vertices.Add(Corners(row, column, corner, y)[0]);
                    }

                    for (int vertex = 0; vertex < 7; vertex++)
                    {
                        colors.Add(new Byte4(terrain[tile], 0, 0, 255));
                    }

                    List<int> target = indices[terrain[tile] == ocean ? 1 : 0];
                    for (int corner = 0; corner < 6; corner++)
                    {
                        target.Add(centre);
                        target.Add(centre + 1 + corner);
                        target.Add(centre + 1 + (corner + 1) % 6);
                    }
                }
            }

            Mesh mesh = new Mesh();
            mesh.Name = string.Format("Terrain_{0}_{1}", patchRow, patchColumn);
            mesh.MeshType = WorldMeshes.EncodingValues.MeshTypeTerrain;
            mesh.OptionMasks = WorldMeshes.EncodingValues.CollidableMeshOptionMask | WorldMeshes.EncodingValues.ColorContainTerrainIndexMeshOptionMask;
            mesh.PatchX = patchColumn;
            mesh.PatchY = patchRow;
            mesh.Vertices = vertices.ToArray();
            mesh.Normals = Array.ConvertAll(mesh.Vertices, vertex => new Vector3(0f, 1f, 0f));
            mesh.Colors = colors.ToArray();
            mesh.BBoxMin = mesh.Vertices[0];
            mesh.BBoxMax = mesh.Vertices[0];
            foreach (Vector3 vertex in mesh.Vertices)
            {
                mesh.BBoxMin = Vector3.Min(mesh.BBoxMin, vertex);
                mesh.BBoxMax = Vector3.Max(mesh.BBoxMax, vertex);
            }

            List<Mesh.SubMesh> subMeshes = new List<Mesh.SubMesh>();
            int[] materialTypes = { WorldMeshes.EncodingValues.NoTransitionPlannarMaterialType, WorldMeshes.EncodingValues.SeaMaterialType };
            int[] pickMasks = { WorldMeshes.EncodingValues.PickMaskGround, WorldMeshes.EncodingValues.PickMaskWater };
            for (int part = 0; part < 2; part++)
            {
                if (indices[part].Count == 0)
                {
                    continue;
                }

                Vector3 partMin = mesh.Vertices[indices[part][0]];
                Vector3 partMax = partMin;
                foreach (int index in indices[part])
                {
                    partMin = Vector3.Min(partMin, mesh.Vertices[index]);
                    partMax = Vector3.Max(partMax, mesh.Vertices[index]);
                }

                subMeshes.Add(new Mesh.SubMesh(materialTypes[part], pickMasks[part], indices[part].ToArray(), new[] { partMin, partMax }, new[] { 0, indices[part].Count / 3 }));
            }

            mesh.SubMeshes = subMeshes.ToArray();
            return mesh;
        }

        // The edges (tile, tile across, edge k from corner k to corner k + 1) of the patch's tiles to the tiles beside them.
        private static IEnumerable<int[]> Edges(int columns, int rows, int patchRow, int patchColumn)
        {
            for (int row = patchRow * PatchSize; row < Math.Min(rows, (patchRow + 1) * PatchSize); row++)
            {
                for (int column = patchColumn * PatchSize; column < Math.Min(columns, (patchColumn + 1) * PatchSize); column++)
                {
                    int odd = row & 1;
                    int[] rowSteps = { 1, 1, 0, -1, -1, 0 };
                    int[] columnSteps = { odd, odd - 1, -1, odd - 1, odd, 1 };
                    for (int edge = 0; edge < 6; edge++)
                    {
                        int acrossRow = row + rowSteps[edge];
                        int acrossColumn = column + columnSteps[edge];
                        if (acrossRow >= 0 && acrossRow < rows && acrossColumn >= 0 && acrossColumn < columns)
                        {
                            yield return new[] { row * columns + column, acrossRow * columns + acrossColumn, edge };
                        }
                    }
                }
            }
        }

        private static Vector3 Centre(int row, int column, float y)
        {
            return new Vector3(column * Apothem * 2f + Apothem + ((row % 2 != 0) ? Apothem : 0f), y, row * 1.5f + 1f);
        }

        private static Vector3[] Corners(int row, int column, int edge, float y)
        {
            Vector3 centre = Centre(row, column, y);
            return Array.ConvertAll(new[] { edge, edge + 1 }, corner => centre + new Vector3((float)Math.Cos(Math.PI / 6.0 + corner * Math.PI / 3.0), 0f, (float)Math.Sin(Math.PI / 6.0 + corner * Math.PI / 3.0)));
        }

        // A flat strip of that half-width from one point to another, a little above them.
        private static Vector3[] Ribbon(Vector3 from, Vector3 to, float halfWidth)
        {
            Vector3 along = Vector3.Normalize(new Vector3(to.X - from.X, 0f, to.Z - from.Z));
            Vector3 side = new Vector3(-along.Z, 0f, along.X) * halfWidth;
            Vector3 lift = new Vector3(0f, 0.05f, 0f);
            return new[] { from - side + lift, from + side + lift, to - side + lift, to + side + lift };
        }

        // A line mesh (region, level or river lines) of the patch, when it has lines: a strip of two triangles on each four points.
        private static void MakeLines(WorldMeshes worldMeshes, string name, int meshType, int materialType, List<Vector3> strips, int patchRow, int patchColumn)
        {
            if (strips.Count == 0)
            {
                return;
            }

            Mesh mesh = new Mesh();
            mesh.Name = name;
            mesh.MeshType = meshType;
            mesh.OptionMasks = 0;
            mesh.PatchX = patchColumn;
            mesh.PatchY = patchRow;
            mesh.Vertices = strips.ToArray();
            mesh.Normals = Array.ConvertAll(mesh.Vertices, vertex => new Vector3(0f, 1f, 0f));
            mesh.Colors = Array.ConvertAll(mesh.Vertices, vertex => new Byte4(0, 0, 0, 255));
            mesh.UVs = new Vector2[mesh.Vertices.Length];
            for (int vertex = 0; vertex < mesh.UVs.Length; vertex++)
            {
                mesh.UVs[vertex] = new Vector2(vertex & 1, (vertex >> 1) & 1);
            }

            mesh.ComputeBoundingBox();
            List<int> indices = new List<int>();
            for (int strip = 0; strip < strips.Count; strip += 4)
            {
                indices.AddRange(new[] { strip, strip + 2, strip + 1, strip + 1, strip + 2, strip + 3 });
            }

            mesh.SubMeshes = new[] { new Mesh.SubMesh(materialType, 0, indices.ToArray(), new[] { mesh.BBoxMin, mesh.BBoxMax }, new[] { 0, indices.Count / 3 }) };
            worldMeshes.MeshList.Add(mesh);
        }

        private static void FillSubPartGrid(WorldData worldData, WorldMeshes worldMeshes, float width, float height)
        {
            Vector2 cellSize = new Vector2(PatchSize * Apothem * 2f, PatchSize * 1.5f);
            worldData.PosToSubPartBBoxMin = Vector2.Zero;
            worldData.PosToSubPartCellSize = cellSize;
            worldData.SubPartCountWidth = (int)Math.Ceiling(Math.Max(width, worldData.BBoxMax.X) / cellSize.X);
            worldData.SubPartCountHeight = (int)Math.Ceiling(Math.Max(height, worldData.BBoxMax.Z) / cellSize.Y);
            worldData.PosToSubPartBBoxMax = new Vector2(worldData.SubPartCountWidth * cellSize.X, worldData.SubPartCountHeight * cellSize.Y);
            List<WorldData.SubPartData> subParts = new List<WorldData.SubPartData>();
            List<int> offsets = new List<int>();
            for (int cellRow = 0; cellRow < worldData.SubPartCountHeight; cellRow++)
            {
                for (int cellColumn = 0; cellColumn < worldData.SubPartCountWidth; cellColumn++)
                {
                    offsets.Add(subParts.Count);
                    Vector2 cellMin = new Vector2(cellColumn * cellSize.X, cellRow * cellSize.Y);
                    Vector2 cellMax = cellMin + cellSize;
                    for (int meshIndex = 0; meshIndex < worldMeshes.MeshList.Count; meshIndex++)
                    {
                        Mesh.SubMesh[] subMeshes = worldMeshes.MeshList[meshIndex].SubMeshes;
                        for (int subMeshIndex = 0; subMeshIndex < subMeshes.Length; subMeshIndex++)
                        {
                            if (Vector2.BBoxTouch(cellMin, cellMax, subMeshes[subMeshIndex].SubPartBBox[0].XZ(), subMeshes[subMeshIndex].SubPartBBox[1].XZ()))
                            {
                                subParts.Add(new WorldData.SubPartData(meshIndex, subMeshIndex, 0));
                            }
                        }
                    }
                }
            }

            offsets.Add(subParts.Count);
            worldData.PosToSubPartDatas = subParts.ToArray();
            worldData.PosToSubPartDataIndex = offsets.ToArray();
        }

        private static byte[] Write(Action<BinaryWriter> write)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    write(writer);
                }

                return stream.ToArray();
            }
        }
    }
}
