/*
 * Exercises the framework's save archive, BZip2 streams, RIFF reader and writer and topological
 * list, each test building its own data in memory or in a new temporary folder. Archive tests add,
 * replace, query and remove entries, then reopen the zip to see what was persisted. RIFF tests
 * write a chunk tree and read it back three ways: flat chunk by chunk, by seek and as a whole
 * tree, checking exact sizes and bytes. Topological tests sort "key:dependency,..." strings
 * through the nested DependsOn mapper, and two Text overloads convert strings to and from UTF-8
 * memory streams.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Cyrotor.IO;
using Cyrotor.IO.Riff;
using Cyrotor.Utilities;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The framework's library: the save archive, BZip2 streams, RIFF files and the topological list.
    /// </summary>
    public class LibraryTests
    {
        [Fact]
        public void Archive_AddReplaceFindReadRemoveAndReopen()
        {
            string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "save.zip");
            using (Archive archive = Archive.Create(path))
            {
                archive.Add("Game\\Statistics.xml", Text("<statistics/>"));
                archive.Add("Game/Notes.txt", Text("old"), CompressionMethod.Uncompressed);
                // Adding an existing name replaces its entry, so three entries remain and the text
                // read back is "new".
                archive.Add("Game/Notes.txt", Text("new"));
                archive.Add("Extra.bin", Text("x"));

                Assert.Equal(3, archive.Entries.Length);
                // Pattern and name lookups ignore case, and the backslash name added above comes
                // back with a forward slash.
                Assert.Equal(new[] { "Game/Statistics.xml" }, archive.GetZipEntries("game/*.XML").Select(entry => entry.Name));
                Assert.True(archive.TryGet("game/notes.txt", out MemoryStream notes));
                Assert.Equal("new", Text(notes));
                archive.Remove("Extra.bin");
                Assert.False(archive.TryGet("Extra.bin", out notes));
                // Close before the using block's Dispose must be allowed.
                archive.Close();
            }

            using (Archive archive = Archive.Open(path, ArchiveMode.Open))
            {
                Assert.Equal(2, archive.Entries.Length);
                Assert.True(archive.TryGet("Game/Statistics.xml", out MemoryStream statistics));
                Assert.Equal("<statistics/>", Text(statistics));
            }
        }

        [Fact]
        public void Archive_OpenOnlyOpensAnExistingFileAndOpenOrCreateMakesOne()
        {
            string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "new.zip");
            Assert.Null(Archive.Open(path, ArchiveMode.Open));
            using (Archive archive = Archive.Open(path, ArchiveMode.OpenOrCreate))
            {
                // Disposing without Close must still write the entry, which the next open finds
                // alone.
                archive.Add("a.txt", Text("a"));
            }

            using (Archive archive = Archive.Open(path, ArchiveMode.OpenOrCreate))
            {
                Assert.Equal("a.txt", archive.Entries.Single().Name);
            }
        }

        [Fact]
        public void BZip2_CompressesAndUncompressesAStream_AndCopiesAStream()
        {
            // The digits and commas of 0 to 4999 make 23,889 bytes of repetitive text, so the
            // packed form must be smaller.
            byte[] original = Encoding.UTF8.GetBytes(string.Join(",", Enumerable.Range(0, 5000)));
            byte[] packed = new MemoryStream(original).Compress();

            Assert.True(packed.Length > 0 && packed.Length < original.Length);
            Assert.Equal(original, new MemoryStream(packed).Uncompress());
            Assert.Throws<EndOfStreamException>(() => new MemoryStream(packed, 0, packed.Length / 2).Uncompress());
            MemoryStream copy = new MemoryStream();
            // Called in static form because an instance method Stream.CopyTo(Stream) would win
            // over an extension method with the same signature.
            StreamExtension.CopyTo(new MemoryStream(original), copy);
            Assert.Equal(original, copy.ToArray());
        }

        [Fact]
        public void Riff_WritesATreeAndReadsItBackChunkByChunkAndWhole()
        {
            MemoryStream file = new MemoryStream();
            RiffStreamWriter writer = new RiffStreamWriter(file, "SAVE");
            writer.WriteChunk("name", "abc");
            writer.WriteDirectoryChunk("outr");
            writer.WriteDirectoryChunk("innr");
            writer.WriteChunk("data", new byte[] { 1, 2, 3 });
            // Writing the same FourCC again appends to that chunk, so the reader sees one "data"
            // chunk holding 1 to 5.
            writer.Write("data", new byte[] { 4, 5 });
            writer.EndDirectoryChunk("innr");
            writer.EndDirectoryChunk("outr");
            writer.WriteChunk("last", "end");
            writer.Flush();

            RiffStreamReader reader = new RiffStreamReader(new MemoryStream(file.ToArray()));
            Chunk[] chunks = new Chunk[8];
            // Chunks fill slots 1 onward in flat order: root, name, the two LIST directories,
            // data, last. Six are read though seven slots were offered.
            Assert.Equal(6, reader.Read(ref chunks, 1, 7));
            Assert.Equal(new[] { "RIFF", "name", "LIST", "LIST", "data", "last" }, chunks.Skip(1).Take(6).Select(chunk => chunk.FourCC));
            Assert.Equal("abc", chunks[2].GetDataHasString());
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, chunks[5].Data);
            Assert.Null(reader.ReadChunk());

            // Seeking by name matches a directory's header FourCC, not "LIST", and the next read
            // is its child "data".
            Assert.Equal("innr", ((DirectoryChunk)reader.Seek("innr", SeekOrigin.Begin)).HeaderFourCC);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, reader.ReadChunk().Data);
            // Index 5 in the flat order (root 0, name 1, outr 2, innr 3, data 4) is "last".
            reader.Seek(5, SeekOrigin.Begin);
            Assert.Equal("end", reader.ReadChunk().GetDataHasString());

            DirectoryChunk root = (DirectoryChunk)reader.RealAll();
            Assert.Equal(file.Length, root.Size);
            Assert.Equal(new[] { "name", "LIST", "last" }, root.Children.Select(chunk => chunk.FourCC));
            DirectoryChunk outer = (DirectoryChunk)root.Children[1];
            // Outer's 8-byte header and form type (12), inner's (12), and the data chunk's 8-byte
            // header with 5 bytes padded to 6 (14) make 38.
            Assert.Equal(8 + 4 + 8 + 4 + 8 + 6, outer.Size);
            Assert.Equal("end", root.Children[2].GetDataHasString());
        }

        [Fact]
        public void Riff_OddChunkSizeExcludesThePadByte()
        {
            MemoryStream file = new MemoryStream();
            RiffStreamWriter writer = new RiffStreamWriter(file, "TEST");
            writer.WriteChunk("odd ", new byte[] { 1, 2, 3 });
            writer.WriteChunk("next", new byte[] { 9 });
            writer.Flush();

            // The stored chunk sizes are 3 and 1, while each odd-length body is followed by one
            // zero pad byte.
            byte[] expected = Encoding.ASCII.GetBytes("RIFF\0\0\0\0TESTodd \x03\0\0\0\x01\x02\x03\0next\x01\0\0\0\x09\0");
            // The file is 12 + 12 + 10 = 34 bytes; the RIFF size leaves out the first 8, and 26
            // fits in the low byte.
            expected[4] = (byte)(expected.Length - 8);
            Assert.Equal(expected, file.ToArray());

            RiffStreamReader reader = new RiffStreamReader(file);
            reader.Seek(1, SeekOrigin.Begin);
            Assert.Equal(new byte[] { 1, 2, 3 }, reader.ReadChunk().Data);
            Assert.Equal(new byte[] { 9 }, reader.ReadChunk().Data);
        }

        [Fact]
        public void Riff_SeekByIndexFromEachOriginAndReadTheRest()
        {
            MemoryStream file = new MemoryStream();
            RiffStreamWriter writer = new RiffStreamWriter(file, "TEST");
            writer.WriteDirectoryChunk("list");
            writer.WriteChunk("aaaa", "a");
            writer.WriteChunk("bbbb", "bb");
            writer.EndDirectoryChunk("list");
            writer.WriteChunk("cccc", "ccc");
            writer.Flush();
            RiffStreamReader reader = new RiffStreamReader(file);

            reader.Seek(2, SeekOrigin.Begin);
            reader.Seek(1, SeekOrigin.Current);
            Assert.Equal("bb", reader.ReadChunk().GetDataHasString());
            // Offset 0 from End is the last chunk, "cccc", so one chunk is left for three slots;
            // offset 1 from End passes it and throws.
            reader.Seek(0, SeekOrigin.End);
            Chunk[] rest = new Chunk[3];
            Assert.Equal(1, reader.Read(ref rest, 0, 3));
            Assert.Equal("ccc", rest[0].GetDataHasString());
            Assert.Throws<ArgumentOutOfRangeException>(() => reader.Seek(1, SeekOrigin.End));
        }

        [Fact]
        public void Riff_EmptyChunkReadsAsEmptyString_AndABadSizeIsRejected()
        {
            MemoryStream file = new MemoryStream();
            RiffStreamWriter writer = new RiffStreamWriter(file, "TEST");
            writer.WriteChunk("empt", string.Empty);
            writer.Flush();
            byte[] bytes = file.ToArray();

            Assert.Equal(string.Empty, new RiffStreamReader(new MemoryStream(bytes)).Seek("empt").GetDataHasString());
            MemoryStream checkedFile = new MemoryStream(file.ToArray());
            // The check runs on a stream that is then read again, and the reader must still find
            // the chunk.
            Assert.True(RiffHelper.CheckStreamRiffCompliance(checkedFile));
            Assert.Equal(string.Empty, new RiffStreamReader(checkedFile).Seek("empt").GetDataHasString());
            // Raising the size's low byte makes the declared size disagree with the stream, and
            // the constructor must reject it.
            bytes[4]++;
            Assert.Throws<RiffStreamReaderException>(() => new RiffStreamReader(new MemoryStream(bytes)));
        }

        [Fact]
        public void TopologicalList_PutsEveryElementAfterItsDependencies()
        {
            TopologicalSortedList<string, string> list = new TopologicalSortedList<string, string>();
            // "mods" names no element, so the sort must tolerate dependencies that are absent.
            foreach (string element in new[] { "city:empire,world", "empire:world,mods", "unit:city,empire", "world:" })
            {
                list.Add(element);
            }

            list.Sort<DependsOn>();

            Assert.Equal(new[] { "world:", "empire:world,mods", "city:empire,world", "unit:city,empire" }, Enumerable.Range(0, list.Count).Select(i => list[i]));
        }

        [Fact]
        public void TopologicalList_SortsAgainAfterAnAdd_AndACycleThrows()
        {
            TopologicalSortedList<string, string> list = new TopologicalSortedList<string, string>();
            list.Add("b:a");
            list.Add("a:");
            list.Sort<DependsOn>();
            list.Add("c:b");
            // Inserting "d:c" ahead of its dependency shows that a second Sort reorders elements
            // added after the first.
            list.Insert(0, "d:c");
            list.Sort<DependsOn>();
            Assert.Equal(new[] { "a:", "b:a", "c:b", "d:c" }, Enumerable.Range(0, list.Count).Select(i => list[i]));

            TopologicalSortedList<string, string> cycle = new TopologicalSortedList<string, string>();
            cycle.Add("x:y");
            cycle.Add("y:x");
            Assert.Throws<InvalidOperationException>(() => cycle.Sort<DependsOn>());
        }

        private static MemoryStream Text(string text)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(text));
        }

        private static string Text(MemoryStream stream)
        {
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        /// <summary>
        /// Maps "key:dependency,dependency" to its key and its dependencies.
        /// </summary>
        private class DependsOn : TopologicalMapper<string, string>
        {
            /// <summary>
            /// The text after the colon, split on commas: "world:" gives no dependencies, and an
            /// element without a colon throws IndexOutOfRangeException.
            /// </summary>
            public override IEnumerable<string> GetDependencies(string element)
            {
                return element.Split(':')[1].Split(',', StringSplitOptions.RemoveEmptyEntries);
            }

            public override string GetIndex(string element)
            {
                return element.Split(':')[0];
            }
        }
    }
}
