// Stand-in world generator (see Program.cs): makes the small world and writes it in the game's binary layout.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace WorldGenerator
{
    public class WorldMaker
    {
        private const byte Ocean = 0;
        private const byte Prairie = 1;
        private const byte Forest = 2;
        private const byte Mountain = 3;

        // {row, column} steps to the six neighbours, by row parity (odd rows are shifted east), as the game's.
        private static readonly int[][][] NeighborOffsets =
        {
            new[] { new[] { 0, 1 }, new[] { 1, 0 }, new[] { 1, -1 }, new[] { 0, -1 }, new[] { -1, -1 }, new[] { -1, 0 } },
            new[] { new[] { 0, 1 }, new[] { 1, 1 }, new[] { 1, 0 }, new[] { 0, -1 }, new[] { -1, 0 }, new[] { -1, 1 } },
        };

        private static readonly string[] TerrainNames = { "TerrainTypeOcean", "TerrainTypePrairie", "TerrainTypeForest", "TerrainTypeMountain" };

        private static readonly string[] BiomeNames = { "BiomeTemperate", "BiomeCold" };

        private readonly int empireCount;
        private readonly string[] minorFactions;
        private readonly Random random;
        private readonly string villageTemplate;
        private readonly List<string> depositTemplates;

        private byte[] terrain;
        private byte[] biomes;
        private sbyte[] relief;
        private short[] regions;
        private byte[] anomalies;
        private List<int> seeds = new List<int>();
        private List<int> river = new List<int>();
        private List<int> villages = new List<int>();
        private List<KeyValuePair<string, int>> deposits = new List<KeyValuePair<string, int>>();
        private int riverMouth;

        public WorldMaker(int columns, int rows, int seed, int empireCount, string[] minorFactions, string villageTemplate, List<string> depositTemplates)
        {
            if (columns < 8 || rows < 6 || columns > 256 || rows > 256)
            {
                throw new ArgumentOutOfRangeException("Width", string.Format("A world of {0}x{1} tiles cannot be made (8x6 to 256x256).", columns, rows));
            }

            this.Columns = columns;
            this.Rows = rows;
            this.Seed = seed;
            this.empireCount = empireCount;
            this.minorFactions = minorFactions;
            this.villageTemplate = villageTemplate;
            this.depositTemplates = depositTemplates;
            this.random = new Random(seed);
        }

        public int Columns { get; }

        public int Rows { get; }

        public int Seed { get; }

        public int RegionCount { get { return this.seeds.Count + 1; } }

        public int PointOfInterestCount { get { return this.villages.Count + this.deposits.Count; } }

        public void Make()
        {
            int count = this.Rows * this.Columns;
            this.terrain = new byte[count];
            this.biomes = new byte[count];
            this.relief = new sbyte[count];
            this.regions = new short[count];
            this.anomalies = new byte[count];
            for (int index = 0; index < count; index++)
            {
                int row = index / this.Columns;
                int column = index % this.Columns;
                double draw = this.random.NextDouble();
                bool edge = row == 0 || column == 0 || row == this.Rows - 1 || column == this.Columns - 1;
                this.terrain[index] = edge ? Ocean : draw < 0.08 ? Mountain : draw < 0.28 ? Forest : Prairie;
                this.relief[index] = (sbyte)(this.terrain[index] == Ocean ? -1 : this.terrain[index] == Mountain ? 3 : this.terrain[index] == Forest ? 1 : 0);
                this.biomes[index] = (byte)((row < this.Rows / 4 || row >= this.Rows - this.Rows / 4) ? 1 : 0);
            }

            // A river from a mountain in the middle of the land down to the sea (its mouth): it falls over the mountain's
            // cliff on its first step, to a tile below that is no mountain.
            int current = (this.Rows / 2) * this.Columns + this.Columns / 2;
            while (this.terrain[current] != Ocean)
            {
                this.river.Add(current);
                current = this.Neighbours(current).OrderBy(index => this.DistanceToEdge(index)).First();
            }

            this.riverMouth = current;
            this.terrain[this.river[0]] = Mountain;
            this.relief[this.river[0]] = 3;
            if (this.terrain[this.river[1]] == Mountain)
            {
                this.terrain[this.river[1]] = Prairie;
                this.relief[this.river[1]] = 0;
            }

            // Land regions around seed tiles far apart on prairie: one an empire, and at least two more for villages.
            int regionCount = this.empireCount + Math.Max(2, this.empireCount);
            List<int> prairie = Enumerable.Range(0, count).Where(index => this.terrain[index] == Prairie).ToList();
            this.seeds.Add(prairie[this.random.Next(prairie.Count)]);
            while (this.seeds.Count < regionCount)
            {
                int farthest = prairie.Where(index => !this.seeds.Contains(index)).OrderByDescending(index => this.seeds.Min(seed => this.Distance(seed, index))).ThenBy(index => index).FirstOrDefault(-1);
                if (farthest < 0)
                {
                    throw new InvalidOperationException("The world has too little land for its empires.");
                }

                this.seeds.Add(farthest);
            }

            for (int index = 0; index < count; index++)
            {
                int nearest = Enumerable.Range(0, this.seeds.Count).OrderBy(seed => this.Distance(this.seeds[seed], index)).First();
                this.regions[index] = (short)(this.terrain[index] == Ocean ? 0 : nearest + 1);
            }

            // A village in each region that holds no spawn location, next to the region's seed where it can.
            for (int region = this.empireCount; region < this.seeds.Count; region++)
            {
                int seed = this.seeds[region];
                int village = this.Neighbours(seed).Where(index => this.regions[index] == region + 1 && this.terrain[index] != Ocean && this.terrain[index] != Mountain).DefaultIfEmpty(seed).First();
                this.villages.Add(village);
            }

            // In each region, a deposit of each ResourceDeposit template on the free land tile nearest the region's seed.
            for (int region = 0; region < this.seeds.Count; region++)
            {
                foreach (string template in this.depositTemplates)
                {
                    int seed = this.seeds[region];
                    int deposit = Enumerable.Range(0, count).Where(index => this.regions[index] == region + 1 && index != seed && !this.villages.Contains(index) && !this.deposits.Any(pair => pair.Value == index)).OrderBy(index => this.Distance(seed, index)).ThenBy(index => index).DefaultIfEmpty(-1).First();
                    if (deposit >= 0)
                    {
                        this.deposits.Add(new KeyValuePair<string, int>(template, deposit));
                    }
                }
            }

            // An anomaly on a forest tile.
            int anomaly = Enumerable.Range(0, count).Where(index => this.terrain[index] == Forest && !this.seeds.Contains(index) && !this.villages.Contains(index)).DefaultIfEmpty(-1).First();
            if (anomaly >= 0)
            {
                this.anomalies[anomaly] = 1;
            }

        }

        public void Write(string outputPath)
        {
            MemoryStream atlas = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(atlas, Encoding.UTF8, true))
            {
                List<Action> maps = new List<Action>
                {
                    () => this.WriteGrid(writer, "Atlas/Maps/Terrain", this.terrain),
                    () => this.WriteGrid(writer, "Atlas/Maps/Biomes", this.biomes),
                    () => this.WriteGrid(writer, "Atlas/Maps/Relief", this.relief),
                    () => this.WriteGrid(writer, "Atlas/Maps/Regions", this.regions),
                    () => this.WriteGrid(writer, "Atlas/Maps/Anomalies", this.anomalies),
                    () => this.WriteGrid(writer, "Atlas/Maps/Exploration", new short[this.terrain.Length]),
                    () => this.WriteTable(writer, "Atlas/Tables/Terrains", TerrainNames.Length, index => { writer.Write((byte)index); writer.Write(TerrainNames[index]); }),
                    () => this.WriteTable(writer, "Atlas/Tables/Biomes", BiomeNames.Length, index => { writer.Write((byte)index); writer.Write(BiomeNames[index]); }),
                    () => this.WriteTable(writer, "Atlas/Tables/Anomalies", 2, index => this.WriteAnomaly(writer, index)),
                    () => this.WriteTable(writer, "Atlas/Tables/Regions", this.RegionCount, index => this.WriteRegion(writer, index)),
                    () => this.WriteTable(writer, "Atlas/Tables/SpawnLocations", this.empireCount, index => this.WritePosition(writer, this.seeds[index])),
                    () => this.WriteTable(writer, "Atlas/Tables/PointOfInterestDefinitions", this.PointOfInterestCount, index => this.WritePointOfInterest(writer, index)),
                    () => this.WriteTable(writer, "Atlas/Tables/Rivers", 1, index => { writer.Write(0); this.WritePositions(writer, this.river); }),
                    () => this.WriteTable(writer, "Atlas/Tables/Ridges", 1, index => this.WritePositions(writer, Enumerable.Range(0, this.terrain.Length).Where(tile => this.terrain[tile] == Mountain).ToList())),
                };
                writer.Write(maps.Count);
                maps.ForEach(map => map());
            }

            string parameters = string.Format("<WorldParameters Columns=\"{0}\" Rows=\"{1}\" IsCyclicWorld=\"false\" />", this.Columns, this.Rows);
            if (File.Exists(outputPath))
            {
                File.Delete(outputPath);
            }

            using (ZipOutputStream zip = new ZipOutputStream(File.Create(outputPath)))
            {
                zip.PutNextEntry(new ZipEntry("World/WorldParameters.xml"));
                byte[] bytes = Encoding.UTF8.GetBytes(parameters);
                zip.Write(bytes, 0, bytes.Length);
                zip.PutNextEntry(new ZipEntry("World/Atlas.bin"));
                atlas.WriteTo(zip);
                byte[] meshes;
                byte[] data;
                GeometryMaker.Make(this.Columns, this.Rows, this.terrain, this.relief, this.regions, this.river.Append(this.riverMouth).ToList(), Ocean, Mountain, out meshes, out data);
                zip.PutNextEntry(new ZipEntry("World/Geometry/WorldMeshes.bin"));
                zip.Write(meshes, 0, meshes.Length);
                zip.PutNextEntry(new ZipEntry("World/Geometry/WorldData.bin"));
                zip.Write(data, 0, data.Length);
                zip.CloseEntry();
            }
        }

        private void WriteGrid<T>(BinaryWriter writer, string id, T[] data) where T : struct
        {
            writer.Write(id);
            writer.Write(this.Columns);
            writer.Write(this.Rows);
            byte[] bytes = new byte[Buffer.ByteLength(data)];
            Buffer.BlockCopy(data, 0, bytes, 0, bytes.Length);
            writer.Write(bytes);
        }

        private void WriteTable(BinaryWriter writer, string id, int count, Action<int> writeRow)
        {
            writer.Write(id);
            writer.Write(count);
            for (int index = 0; index < count; index++)
            {
                writeRow(index);
            }
        }

        // AnomalyTypeDefinition: type (int16), name, tiles as int16 row and column; the table is indexed by type (0: none).
        private void WriteAnomaly(BinaryWriter writer, int type)
        {
            List<int> tiles = Enumerable.Range(0, this.anomalies.Length).Where(index => type != 0 && this.anomalies[index] == type).ToList();
            writer.Write((short)type);
            writer.Write(type == 0 ? string.Empty : "AnomalyTypeRuins");
            writer.Write(tiles.Count);
            foreach (int tile in tiles)
            {
                writer.Write((short)(tile / this.Columns));
                writer.Write((short)(tile % this.Columns));
            }
        }

        // Region: index, name, minor faction, flags, the continent block, borders, frontiers, barycenter, radius.
        private void WriteRegion(BinaryWriter writer, int region)
        {
            List<int> tiles = Enumerable.Range(0, this.regions.Length).Where(index => this.regions[index] == region).ToList();
            int rowSum = tiles.Sum(tile => tile / this.Columns);
            int columnSum = tiles.Sum(tile => tile % this.Columns);
            int barycenter = tiles.Count == 0 ? 0 : tiles.OrderBy(tile => Math.Abs(tile / this.Columns * tiles.Count - rowSum) + Math.Abs(tile % this.Columns * tiles.Count - columnSum)).First();
            bool hasVillage = region > this.empireCount;
            writer.Write((short)region);
            writer.Write("Region" + region);
            writer.Write(hasVillage && this.minorFactions.Length > 0 ? this.minorFactions[(region - this.empireCount - 1) % this.minorFactions.Length] : string.Empty);
            writer.Write(region == 0 ? 1u : 8u);
            writer.Write(6546549u);
            writer.Write((byte)(region == 0 ? 0 : 1));
            writer.Write((short)(barycenter / this.Columns));
            writer.Write((short)(barycenter % this.Columns));
            Dictionary<int, List<int>> borders = new Dictionary<int, List<int>>();
            foreach (int tile in tiles)
            {
                foreach (int neighbour in this.Neighbours(tile).Where(index => this.regions[index] != region))
                {
                    List<int> border;
                    if (!borders.TryGetValue(this.regions[neighbour], out border))
                    {
                        borders[this.regions[neighbour]] = border = new List<int>();
                    }

                    if (!border.Contains(tile))
                    {
                        border.Add(tile);
                    }
                }
            }

            writer.Write(borders.Count);
            foreach (KeyValuePair<int, List<int>> border in borders.OrderBy(pair => pair.Key))
            {
                writer.Write((short)border.Key);
                this.WritePositions(writer, border.Value);
            }

            writer.Write(0);
            writer.Write((short)(barycenter / this.Columns));
            writer.Write((short)(barycenter % this.Columns));
            writer.Write(tiles.Count == 0 ? 0 : tiles.Max(tile => this.Distance(tile, barycenter)));
        }

        // PointOfInterestDefinition: template name, row and column (int32), then the overrides (a village's Type; a
        // deposit's properties are its template's).
        private void WritePointOfInterest(BinaryWriter writer, int index)
        {
            if (index >= this.villages.Count)
            {
                writer.Write(this.deposits[index - this.villages.Count].Key);
                this.WritePosition(writer, this.deposits[index - this.villages.Count].Value);
                writer.Write(0);
                return;
            }

            writer.Write(this.villageTemplate);
            this.WritePosition(writer, this.villages[index]);
            writer.Write(1);
            writer.Write("Type");
            writer.Write("Village");
        }

        private void WritePosition(BinaryWriter writer, int tile)
        {
            writer.Write(tile / this.Columns);
            writer.Write(tile % this.Columns);
        }

        private void WritePositions(BinaryWriter writer, List<int> tiles)
        {
            writer.Write(tiles.Count);
            tiles.ForEach(tile => this.WritePosition(writer, tile));
        }

        private IEnumerable<int> Neighbours(int tile)
        {
            int row = tile / this.Columns;
            int column = tile % this.Columns;
            foreach (int[] offset in NeighborOffsets[row & 1])
            {
                int neighbourRow = row + offset[0];
                int neighbourColumn = column + offset[1];
                if (neighbourRow >= 0 && neighbourRow < this.Rows && neighbourColumn >= 0 && neighbourColumn < this.Columns)
                {
                    yield return neighbourRow * this.Columns + neighbourColumn;
                }
            }
        }

        // Hex distance over offset rows, as WorldPosition.GetDistance on a world that does not wrap.
        private int Distance(int left, int right)
        {
            int leftRow = left / this.Columns;
            int rightRow = right / this.Columns;
            int columns = (right % this.Columns - rightRow / 2) - (left % this.Columns - leftRow / 2);
            int rows = rightRow - leftRow;
            return Math.Sign(rows) == Math.Sign(columns) ? Math.Abs(rows + columns) : Math.Max(Math.Abs(rows), Math.Abs(columns));
        }

        private int DistanceToEdge(int tile)
        {
            int row = tile / this.Columns;
            int column = tile % this.Columns;
            return Math.Min(Math.Min(row, this.Rows - 1 - row), Math.Min(column, this.Columns - 1 - column));
        }
    }
}
