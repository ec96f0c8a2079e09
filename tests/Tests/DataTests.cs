/*
 * Checks the data layer end to end: the Bootloader fills the static databases while the engine
 * loop runs, named references resolve against those databases, and a Database reads typed rows
 * from an XML file by element name. It also checks that objects written by Cyrotor's XmlWriter
 * read back equal through XmlReader, once through a zip Archive and once through a plain stream.
 * Every test here works on the static Databases, and one drives the shared engine loop. The Engine
 * collection keeps xUnit from running them in parallel with the other classes in that collection.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using XmlTypeAttribute = System.Xml.Serialization.XmlTypeAttribute;
using XmlAttributeAttribute = System.Xml.Serialization.XmlAttributeAttribute;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml.Serialization;
using Xunit;
using XmlReader = Cyrotor.Xml.XmlReader;
using XmlWriter = Cyrotor.Xml.XmlWriter;

namespace Tests
{
    /// <summary>
    /// The data layer: databases filled from the Data folder, and objects saved and loaded through Cyrotor.Xml.
    /// </summary>
    [Collection("Engine")]
    public class DataTests
    {
        /// <summary>
        /// The Data folder that the build copies beside the tests.
        /// </summary>
        private static readonly string DataDirectory = Path.Combine(AppContext.BaseDirectory, "Data");

        [Fact]
        public void Databases_TheStartFillsTheDatabaseOfEachFileAndFindsRowsByName()
        {
            // The loop is reset before the Bootloader is added and again at the end, so this test
            // neither sees nor leaves engine state from other tests in the Engine collection.
            UnityEngine.EngineLoop.Reset();
            new UnityEngine.GameObject("Bootloader").AddComponent<global::Bootloader>();
            UnityEngine.EngineLoop.Run(3);

            IDatabase<GameScoreDefinition> database = Databases.GetDatabase<GameScoreDefinition>();
            Assert.True(database.TryGetValue(GameScores.Names.GlobalScore, out GameScoreDefinition globalScore));
            Assert.True(globalScore.Tags.Contains("Ranked"));
            // An unknown name makes TryGetValue return false and GetValue return null rather than
            // throw.
            Assert.False(database.TryGetValue("NoSuchScore", out GameScoreDefinition missing));
            Assert.Null(database.GetValue("NoSuchScore"));
            // No database of this type is filled, so the flag decides the result: false gives
            // null, and true gives a database with no rows.
            Assert.Null(Databases.GetDatabase<ResourceConverterDefinition>(false));
            Assert.Empty(Databases.GetDatabase<ResourceConverterDefinition>(true).GetValues());
            UnityEngine.EngineLoop.Reset();
        }

        [Fact]
        public void XmlNamedReference_GetInstancesLeavesOutUnknownNamesAndKeepsTheResult()
        {
            // Loading the folder directly fills the databases without starting the engine.
            Databases.Load(DataTests.DataDirectory);
            GameScoreDefinition[] instances = null;
            // The unknown name comes first, so the test also shows it is dropped rather than
            // leaving a gap or null at the front of the result.
            XmlNamedReference[] references = { new XmlNamedReference("NoSuchScore"), new XmlNamedReference(GameScores.Names.GlobalScore) };

            GameScoreDefinition[] found = XmlNamedReference.GetInstancesFromXmlReferences(references, ref instances);

            Assert.Equal(new StaticString[] { GameScores.Names.GlobalScore }, found.Select(score => score.Name));
            Assert.Same(found, instances);
            // Once the cache holds an array, a call with no references returns that same array
            // instead of building a new one.
            Assert.Same(found, XmlNamedReference.GetInstancesFromXmlReferences(new XmlNamedReference[0], ref instances));
        }

        [Fact]
        public void Database_ReadsRowsByTheElementNamesOfTheRowTypesAndLaterRowsReplaceEarlierOnes()
        {
            Database<TestRow> database = new Database<TestRow>();
            // The three rows are TestRow A with Value 1, Special B (the XmlType name of
            // SpecialTestRow), then TestRow A with Value 2. The second A replaces the first, so
            // two rows remain and A holds 2.
            database.Load(DataTests.File("<Datatable><TestRow Name=\"A\" Value=\"1\"/><Special Name=\"B\"/><TestRow Name=\"A\" Value=\"2\"/></Datatable>"));

            Assert.Equal(2, database.GetValue("A").Value);
            Assert.IsType<SpecialTestRow>(database.GetValue("B"));
            Assert.Equal(2, database.GetValues().Length);
            // Elements are matched by the XmlType name, so "SpecialTestRow" matches no row type
            // and Load throws InvalidDataException.
            Assert.Throws<InvalidDataException>(() => database.Load(DataTests.File("<Datatable><SpecialTestRow Name=\"C\"/></Datatable>")));
        }

        [Fact]
        public void GameStatistics_RecordingSavedInTheArchiveLoadsBackEqual()
        {
            // The tree is recording, then Turn #2 with a value and a tag, then two children, one
            // with Gold and one empty. The empty child checks that a snapshot without values or
            // children also survives the round trip.
            GameStatisticsRecording recording = new GameStatisticsRecording("GameStatisticsRecording #1");
            Snapshot turn = recording.TakeSnapshot("Turn #2");
            turn.Write("Turn", 2f);
            turn.Tags.AddTag("Turn");
            turn.TakeSnapshot("Empire0").Write("Gold", 12.5f);
            turn.TakeSnapshot("Empire1");
            string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "save.zip");

            CultureInfo culture = CultureInfo.CurrentCulture;
            // fr-FR writes decimals with a comma, so this checks that 12.5f and 2f round trip
            // under a non-invariant culture. The finally block restores the culture for later
            // tests.
            CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
            try
            {
                // Written and read as GameStatisticsManager does on GameSaving and on Loaded.
                using (Archive archive = Archive.Create(path))
                {
                    MemoryStream memoryStream = new MemoryStream();
                    using (XmlWriter writer = XmlWriter.Create(memoryStream))
                    {
                        // The declaration is written through the inner writer, which is why the
                        // reading half starts with ReadToDescendant on the inner reader.
                        writer.Writer.WriteStartDocument();
                        writer.WriteStartElement("GameStatisticsManager");
                        writer.WriteStartElement("Recordings");
                        writer.WriteAttributeString("Count", 1);
                        // WriteElementSerializable takes its argument by ref, so the recording
                        // goes through a local of the interface type.
                        IXmlSerializable snapshot = recording;
                        writer.WriteElementSerializable(ref snapshot);
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }

                    // The entry path must match the one TryGet looks up after the archive is
                    // reopened below.
                    archive.Add("Game/GameStatistics.xml", memoryStream);
                    archive.Close();
                }

                using (Archive archive = Archive.Open(path, ArchiveMode.Open))
                {
                    Assert.True(archive.TryGet("Game/GameStatistics.xml", out MemoryStream stream));
                    using (XmlReader reader = XmlReader.Create(stream))
                    {
                        reader.Reader.ReadToDescendant("GameStatisticsManager");
                        reader.ReadStartElement("GameStatisticsManager");
                        reader.ReadStartElement("Recordings");
                        // The comparison is recursive, through AssertEqual, over names, tags,
                        // values and children.
                        DataTests.AssertEqual(recording, reader.ReadElementSerializable<GameStatisticsRecording>());
                    }
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void XmlReader_ReadsBackWhatTheWriterWritesAndGivesDefaultsForMissingAttributes()
        {
            AIMinorEmpireDeploymentStep step = new AIMinorEmpireDeploymentStep(new DeploymentStepDefinition()) { MaxRoamingArmySize = 3, StartTurn = 7 };
            MemoryStream stream = new MemoryStream();
            using (XmlWriter writer = XmlWriter.Create(stream))
            {
                writer.WriteStartElement("Steps");
                writer.WriteElementSerializable(ref step);
                // An element written after the step shows that reading the step stops at its end
                // tag and leaves the reader on Next.
                writer.WriteElementString("Next", 1.5f);
                writer.WriteEndElement();
            }

            // Writing left the position at the end of the stream, so it is rewound before reading.
            stream.Position = 0;
            using (XmlReader reader = XmlReader.Create(stream))
            {
                reader.ReadStartElement("Steps");
                AIMinorEmpireDeploymentStep read = reader.ReadElementSerializable<AIMinorEmpireDeploymentStep>();
                // Duration and Name are never set on the step, so the read values must equal
                // whatever the original holds for them.
                Assert.Equal(new object[] { 3, 7, step.Duration, step.Name }, new object[] { read.MaxRoamingArmySize, read.StartTurn, read.Duration, read.Name });
                // The Next element has no version attribute, so reading it gives the default 0
                // instead of failing.
                Assert.Equal(0, reader.ReadVersionAttribute());
                Assert.Equal(1.5f, reader.ReadElementString<float>("Next"));
                reader.ReadEndElement("Steps");
            }
        }

        /// <summary>
        /// Tags are compared by their string form and values are sorted by key, so write order does
        /// not matter; children are compared in order. A null child array counts as empty, so a
        /// snapshot without children matches one with an empty array.
        /// </summary>
        private static void AssertEqual(Snapshot expected, Snapshot actual)
        {
            Assert.Equal(expected.Name, actual.Name);
            Assert.Equal(expected.Tags.ToString(), actual.Tags.ToString());
            Assert.Equal(expected.KeyValuePairs.OrderBy(pair => pair.Key), actual.KeyValuePairs.OrderBy(pair => pair.Key));
            Snapshot[] expectedChildren = expected.Snapshots ?? new Snapshot[0];
            Snapshot[] actualChildren = actual.Snapshots ?? new Snapshot[0];
            Assert.Equal(expectedChildren.Length, actualChildren.Length);
            for (int index = 0; index < expectedChildren.Length; index++)
            {
                DataTests.AssertEqual(expectedChildren[index], actualChildren[index]);
            }
        }

        private static string File(string xml)
        {
            // Each call makes its own temporary directory, so two loads in one test never read the
            // same file.
            string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Rows.xml");
            System.IO.File.WriteAllText(path, xml);
            return path;
        }

        /// <summary>
        /// With no XmlType of its own, this row is read from elements named TestRow.
        /// </summary>
        public class TestRow : DatatableElement
        {
            [XmlAttribute("Value")]
            public int Value { get; set; }
        }

        [XmlType("Special")]
        public class SpecialTestRow : TestRow
        {
        }
    }
}
