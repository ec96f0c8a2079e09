/*
 * Checks network messages, the atlas map store and the grid, heap, hexagon, tag, text and Bezier
 * helpers through round trips and edge cases. Messages are packed with ToBytes and rebuilt by
 * Message.FromBytes from their ID. Atlas tests hand-write a serialized atlas, load it into an
 * atlas from NewAtlas, change a grid and serialize it back. An atlas accepts a map, by Add or by
 * Deserialize, only under a name registered to its map type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Extensions;
using Cyrotor.Math;
using Cyrotor.Unity.Math;
using Cyrotor.Unity.Messaging;
using Cyrotor.Utilities.Maps;
using UnityEngine;
using Xunit;
using BinaryReader = System.IO.BinaryReader;
using BinaryWriter = System.IO.BinaryWriter;

namespace Tests
{
    /// <summary>
    /// Network messages, the world atlas maps, and the grid, heap, tag and path rules they rest on.
    /// </summary>
    public class MessagingMapsTests
    {
        [Fact]
        public void Message_PackedThenUnpackedByItsIdGivesTheSameMessageAndUnknownIdsAreRefused()
        {
            byte[] ticket = new byte[] { 7, 0, 255, 42 };
            byte[] bytes = new GameClientAuthTicketMessage(ticket, (uint)ticket.Length).ToBytes();

            GameClientAuthTicketMessage message = Assert.IsType<GameClientAuthTicketMessage>(Message.FromBytes(bytes));
            Assert.Equal((short)GameClientMessageID.AuthTicket, message.ID);
            Assert.Equal(4u, message.Length);
            Assert.Equal(ticket, message.Ticket);
            // Only the two bytes of an unknown short ID are given, and FromBytes must refuse them
            // with InvalidDataException.
            Assert.Throws<InvalidDataException>(() => Message.FromBytes(BitConverter.GetBytes((short)9999)));
        }

        [Fact]
        public void Atlas_LoadsTheWorldTablesAndGridsAndPacksThemBack()
        {
            MemoryStream stream = new MemoryStream();
            // leaveOpen keeps the stream usable after the writer is disposed and flushed.
            using (BinaryWriter writer = new BinaryWriter(stream, System.Text.Encoding.UTF8, true))
            {
                // Layout: map count, then each map's length-prefixed name and body. The table body
                // is an entry count with a type byte and a name per entry; the grid body is 3
                // columns, 2 rows and 6 bytes by row.
                writer.Write(2);
                writer.Write("Atlas/Tables/Biomes");
                writer.Write(2);
                writer.Write((byte)3);
                writer.Write("Forest");
                writer.Write((byte)7);
                writer.Write("Desert");
                writer.Write("Atlas/Maps/Biomes");
                writer.Write(3);
                writer.Write(2);
                writer.Write(new byte[] { 0, 1, 2, 3, 4, 5 });
            }

            Atlas atlas = NewAtlas();
            stream.Position = 0;
            atlas.Deserialize(new BinaryReader(stream));
            BiomeTypeName[] biomes = ((Map<BiomeTypeName>)atlas.GetMap("Atlas/Tables/Biomes")).Data;
            Assert.Equal(new[] { 3, 7 }, biomes.Select(biome => biome.TypeValue));
            Assert.Equal(new[] { "Forest", "Desert" }, biomes.Select(biome => (string)biome.Value));
            GridMap<byte> grid = (GridMap<byte>)atlas.GetMap("Atlas/Maps/Biomes");
            // Row 1, column 2 of a 3-wide grid is index 1 × 3 + 2 = 5, which holds 5.
            Assert.Equal(5, grid.GetValue(1, 2));

            // Row 0, column 1 is index 1, so the data becomes 0, 9, 2, 3, 4, 5.
            grid.SetValue(0, 1, 9);
            Atlas saved = NewAtlas();
            saved.AddMap(grid);
            stream = new MemoryStream();
            saved.Serialize(new BinaryWriter(stream));
            Atlas loaded = NewAtlas();
            stream.Position = 0;
            loaded.Deserialize(new BinaryReader(stream));
            Assert.Equal(new byte[] { 0, 9, 2, 3, 4, 5 }, ((GridMap<byte>)loaded.GetMap("Atlas/Maps/Biomes")).Data);
        }

        [Fact]
        public void Atlas_RefusesUnregisteredMapsAndGridsRefuseTilesOutside()
        {
            GridMap<short> regions = new GridMap<short>("Atlas/Maps/Regions", 3, 2);
            // NewAtlas has no "Atlas/Maps/Regions" registration, so AddMap throws.
            Assert.Throws<ArgumentException>(() => NewAtlas().AddMap(regions));
            MemoryStream stream = new MemoryStream();
            Atlas atlas = new Atlas();
            atlas.RegisterMapType<GridMap<short>>("Atlas/Maps/Regions");
            atlas.AddMap(regions);
            atlas.Serialize(new BinaryWriter(stream));
            stream.Position = 0;
            // The stream names a map this atlas never registered.
            Assert.Throws<InvalidDataException>(() => NewAtlas().Deserialize(new BinaryReader(stream)));

            // Column 3 of a 3-column map must not read row 1, column 0.
            Assert.Throws<ArgumentOutOfRangeException>(() => regions.GetValue(0, 3));
            // Row 2 is past the last row of a 2-row grid.
            Assert.Throws<ArgumentOutOfRangeException>(() => regions.SetValue(2, 0, 1));
        }

        [Fact]
        public void BinaryHeap_RemovesTheSmallestFirst()
        {
            // Capacity 4 is below the seven scores added, so the heap must grow; the duplicate 8
            // is kept.
            BinaryHeap<int> heap = new BinaryHeap<int>(4);
            foreach (int score in new[] { 5, 3, 8, 1, 9, 2, 8 })
            {
                heap.Add(score);
            }

            // The smallest, 1, leaves first, and the 0 added afterwards must still come out ahead
            // of the rest.
            Assert.Equal(1, heap.Remove());
            heap.Add(0);
            List<int> order = new List<int>();
            while (heap.Count > 0)
            {
                order.Add(heap.Remove());
            }

            Assert.Equal(new[] { 0, 2, 3, 5, 8, 8, 9 }, order);
            Assert.Throws<InvalidOperationException>(() => heap.Remove());
        }

        [Fact]
        public void Hexagon_NeighboursOfEvenAndOddRowsAreOneWidthAwayInTheirFacing()
        {
            // The game's neighbours by facing 0..5 (WorldPosition.NeighborOffsets), from an even and an odd row.
            int[][,] offsets = new int[][,]
            {
                new int[,] { { 0, 1 }, { 1, 0 }, { 1, -1 }, { 0, -1 }, { -1, -1 }, { -1, 0 } },
                new int[,] { { 0, 1 }, { 1, 1 }, { 1, 0 }, { 0, -1 }, { -1, 0 }, { -1, 1 } }
            };
            // row % 2 picks the even or odd offset table; each pair is a row change and a column
            // change from column 4.
            for (int row = 2; row <= 3; row++)
            {
                Vector2 center = Hexagon.GetGeometryPosition(row, 4);
                for (int facing = 0; facing < 6; facing++)
                {
                    Vector2 step = Hexagon.GetGeometryPosition(row + offsets[row % 2][facing, 0], 4 + offsets[row % 2][facing, 1]) - center;
                    Assert.Equal(Hexagon.One.Width, (float)Math.Sqrt(step.x * step.x + step.y * step.y), 3);
                    // Facing n lies at n × 60 degrees, so facing 5 expects 300, not −60. Facing 1
                    // from an even row (row + 1, same column) lies at 60 degrees, which puts odd
                    // rows half a width to the right of even rows.
                    Assert.Equal(facing * 60f, step.PositiveAngle() * Mathf.Rad2Deg, 2);
                }
            }
        }

        [Fact]
        public void Tags_ReadBackWhatTheyWriteAndTextSplitsAndReplacesWholeKeys()
        {
            // The cast splits on ';' and ',', trims spaces and drops the repeated Hidden; ToString
            // joins with commas in insertion order.
            Tags tags = (Tags)" Hidden ;Quest,Hidden";
            tags.AddTag("Marker");
            Tags copy = new Tags();
            copy.ParseTags(tags.ToString());
            Assert.Equal("Hidden,Quest,Marker", copy.ToString());
            copy.RemoveTag("Quest");
            Assert.False(copy.Contains("Quest"));

            // Separators come back as their own tokens, and "$Target" stays whole.
            Assert.Equal(new[] { "Go", " ", "to", ",", " ", "$Target", "." }, StringHelper.SplitAndKeep("Go to, $Target.", new[] { ' ', ',', '.' }));
            string text = null;
            // Keys are replaced whole: "$TargetName" becomes B, not A followed by "Name".
            StringHelper.Replace("$Target of $TargetName", new Dictionary<string, string> { { "$Target", "A" }, { "$TargetName", "B" } }, ref text);
            Assert.Equal("A of B", text);
        }

        [Fact]
        public void BezierPath_RunsFromTheFirstPointToTheLastThroughTheWaypoints()
        {
            Vector3 start = new Vector3(0f, 0f, 0f);
            Vector3 target = new Vector3(10f, 0f, 0f);
            BezierPathDetailed arc = new BezierPathDetailed(new[] { start, new Vector3(5f, 5f, 0f), target }, 0.05f, 0f, 0f, 0f, 2f);
            arc.BuildCurve();
            // The length lies between the 10-unit chord and the two legs through (5, 5, 0), 2 ×
            // √50 ≈ 14.14.
            Assert.InRange(arc.CurveLength, 10f, 2f * System.MathF.Sqrt(50f));
            Assert.True(arc.RequestedTimeCoef > 1f);
            BezierPathDetailed.ArcData current = null;
            Vector3 position = Vector3.zero;
            Quaternion rotation = Quaternion.identity;
            Assert.True(arc.GetCurvePositionAndRotation(0f, ref current, ref position, ref rotation));
            Assert.Equal(0f, Vector3.Distance(start, position), 4);
            // At the full length the call returns false, with the position on the last point and
            // current the last arc.
            Assert.False(arc.GetCurvePositionAndRotation(arc.CurveLength, ref current, ref position, ref rotation));
            Assert.Equal(0f, Vector3.Distance(target, position), 4);
            Assert.Same(arc.GetArcByIndex(arc.GetArcsCount() - 1), current);

            Vector3 waypoint = new Vector3(2f, 0f, 3f);
            BezierPathDetailedInterpolation path = new BezierPathDetailedInterpolation(new[] { start, waypoint, target }, 0.1f, 0f, 0f, 0f, 0f, 0.3f);
            path.BuildCurve();
            // Some arc must sit on the waypoint within 1E-4, so the interpolating path passes
            // through it.
            Assert.Contains(Enumerable.Range(0, path.GetArcsCount()), index => Vector3.Distance(path.GetArcByIndex(index).Position, waypoint) < 1E-4f);
            path.GetCurvePositionAndRotation(path.CurveLength / 2f, out current, out position, out rotation);
            // The arc's rotation must turn forward into its stored direction.
            Assert.Equal(0f, Vector3.Distance(current.Rotation * Vector3.forward, current.Direction), 4);
        }

        /// <summary>
        /// Each call makes a new atlas, so tests share no registrations.
        /// </summary>
        private static Atlas NewAtlas()
        {
            // Registered as WorldAtlas registers them.
            Atlas atlas = new Atlas();
            atlas.RegisterMapType<GridMap<byte>>("Atlas/Maps/Biomes");
            atlas.RegisterMapType<Map<BiomeTypeName>>("Atlas/Tables/Biomes");
            return atlas;
        }
    }
}
