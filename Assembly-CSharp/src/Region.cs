/*
 * Region describes one area of the world map, built from two sources.
 * IBinarySerializable.Deserialize reads the fixed atlas data from a binary stream in a set order:
 * index, name, minor faction, flags, an optional continent and visual-centre block, then the
 * borders and frontiers, then the barycenter. The nested Border and Frontier classes each consume
 * their own records from that same reader. ReadXml and WriteXml carry the save-game state: the
 * user-defined name, the points of interest and the neighbourhood bits. LocalizedName shows the
 * user's name first, and setting UserDefinedName raises UserDefinedNameChange.
 */
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using IXmlSerializable = Cyrotor.Xml.Serialization.IXmlSerializable;
 
public partial class Region : IXmlSerializable, IBinarySerializable
{
    /// <summary>
    /// Marks the optional continent and visual-centre block in the binary stream. It is a public
    /// static field, not readonly, so assigning it changes which streams are recognised.
    /// </summary>
    public static uint MagicNumber = 6546549u;

    private string userDefinedName;

    /// <summary>
    /// A region that has not been deserialized has index -1, an empty name and no borders.
    /// Frontiers, PointOfInterests and WorldPositions stay null until something sets them.
    /// </summary>
    public Region()
    {
        this.Borders = new Border[0];
        this.EmpireBitsForNeighbourhood = 0;
        this.Index = -1;
        this.Name = string.Empty;
    }

    public event EventHandler UserDefinedNameChange;

    /// <summary>
    /// Fields must be read in exactly this order to match the stream layout. Index and every
    /// neighbour index are stored as 16-bit values and widened to int.
    /// </summary>
    void IBinarySerializable.Deserialize(BinaryReader reader)
    {
        this.Index = (int)reader.ReadInt16();
        this.Name = reader.ReadString();
        this.MinorEmpireFactionName = (StaticString)reader.ReadString();
        this.Flags = (RegionFlags)reader.ReadUInt32();

        // Read magic:
        {
            // The next four bytes decide whether the optional block is present. On a mismatch the
            // stream is rewound so those bytes are read again as the border count, which needs a
            // seekable base stream. Without the block, ContinentId stays 0 and VisualCenter keeps
            // its default.
            uint checkMagicNumber = reader.ReadUInt32();
            if (MagicNumber == checkMagicNumber) {
                this.ContinentId = reader.ReadByte();
                short x = reader.ReadInt16();
                short z = reader.ReadInt16();
                this.VisualCenter = new WorldPosition(x, z);
            } else {
                reader.BaseStream.Position -= 4;
            }
        }

        // A negative count makes the array allocation throw.
        int bordersCount = reader.ReadInt32();
        this.Borders = new Border[bordersCount];
        for (int i = 0; i < this.Borders.Length; i++)
        {
            // Each border reads its whole record from the shared reader, so the frontier count is
            // only reached after every border has been read.
            this.Borders[i] = new Border();
            ((IBinarySerializable)this.Borders[i]).Deserialize(reader);
        }
        int frontiersCount = reader.ReadInt32();
        this.Frontiers = new Frontier[frontiersCount];
        for (int i = 0; i < this.Frontiers.Length; i++)
        {
            this.Frontiers[i] = new Frontier();
            ((IBinarySerializable)this.Frontiers[i]).Deserialize(reader);
        }
        // The barycenter is stored with 16-bit coordinates, while border positions use 32-bit
        // ints.
        short barycenterX = reader.ReadInt16();
        short barycenterY = reader.ReadInt16();
        this.Barycenter = new WorldPosition(barycenterX, barycenterY);
        this.MaximumRadiusFromBarycenter = reader.ReadInt32();
    }

    /// <summary>
    /// Regions are written by the world generator only, as the other tables of the world's atlas.
    /// </summary>
    void IBinarySerializable.Serialize(BinaryWriter writer)
    {
        throw new NotSupportedException();
    }

    public virtual void ReadXml(XmlReader reader)
    {
        // Needs a running game. Neither the game service nor its Game is checked before use.
        IGameService instance = Services.GetService<IGameService>();
        IGameEntityRepositoryService gameEntityRepositoryService = instance.Game.Services.GetService<IGameEntityRepositoryService>();
        this.userDefinedName = reader.GetAttribute("UserDefinedName");
        reader.ReadStartElement();
        // The loop runs exactly Count times. Null results are skipped, so the array can be shorter
        // than Count; for example, Count 3 with one null element gives 2 points.
        int count = reader.GetAttribute<int>("Count");
        reader.ReadStartElement("PointsOfInterest");
        List<PointOfInterest> pointOfInterests = new List<PointOfInterest>();
        for (int i = 0; i < count; i++)
        {
            PointOfInterest pointOfInterest = reader.ReadElementSerializable<PointOfInterest>();
            if (pointOfInterest != null)
            {
                // Each kept point is linked back to this region and registered with the game's
                // entity repository.
                pointOfInterest.Region = this;
                pointOfInterests.Add(pointOfInterest);
                gameEntityRepositoryService.Register(pointOfInterest);
            }
        }

        this.PointOfInterests = pointOfInterests.ToArray();
        reader.ReadEndElement("PointsOfInterest");
        // Must come after the PointsOfInterest end element, matching the order used by WriteXml.
        this.EmpireBitsForNeighbourhood = reader.ReadElementString<int>("EmpireBitsForNeighbourhood");
    }

    public virtual void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString<int>("Index", this.Index);
        // The attribute is left out when the name is null or empty, and ReadXml then reads no user
        // name.
        if (!string.IsNullOrEmpty(this.userDefinedName))
        {
            writer.WriteAttributeString("UserDefinedName", this.userDefinedName);
        }
        writer.WriteStartElement("PointsOfInterest");
        // A null array is written with Count 0, so ReadXml later rebuilds an empty array.
        if (this.PointOfInterests != null)
        {
            writer.WriteAttributeString<int>("Count", this.PointOfInterests.Length);
            for (int i = 0; i < this.PointOfInterests.Length; i++)
            {
                IXmlSerializable value = this.PointOfInterests[i];
                // The element is passed by ref through a local variable, so the array slot itself
                // cannot be replaced.
                writer.WriteElementSerializable<IXmlSerializable>(ref value);
            }
        }
        else
        {
            writer.WriteAttributeString<int>("Count", 0);
        }
        writer.WriteEndElement();
        writer.WriteElementString<int>("EmpireBitsForNeighbourhood", this.EmpireBitsForNeighbourhood);
    }

    public WorldPosition Barycenter { get; private set; }

    public int MaximumRadiusFromBarycenter { get; private set; }

    public Border[] Borders { get; private set; }

    public City City { get; set; }

    public int EmpireBitsForNeighbourhood { get; set; }

    public RegionFlags Flags { get; private set; }

    public byte ContinentId { get; private set; }

    public WorldPosition VisualCenter { get; private set; }

    public Frontier[] Frontiers { get; private set; }

    public int Index { get; private set; }

    public bool IsOcean
    {
        get
        {
            // Tests a single flag bit, and other bits do not affect the result.
            return (this.Flags & RegionFlags.Oceanic) == RegionFlags.Oceanic;
        }
    }

    public bool IsWasteland
    {
        get
        {
            // Either the east-west or the north-south wastes bit is enough to mark a wasteland.
            return (this.Flags & RegionFlags.WastesEW) == RegionFlags.WastesEW || (this.Flags & RegionFlags.WastesNS) == RegionFlags.WastesNS;
        }
    }

    public bool IsContinent
    {
        get
        {
            return (this.Flags & RegionFlags.Continent) == RegionFlags.Continent;
        }
    }

    [XmlIgnore]
    public string LocalizedName
    {
        get
        {
            // Order of preference: the user-defined name, then Name localized with Name as the
            // fallback, then the raw Name when no localization service is registered.
            if (!string.IsNullOrEmpty(this.userDefinedName))
            {
                return this.userDefinedName;
            }
            ILocalizationService localizationService = Services.GetService<ILocalizationService>();
            if (localizationService != null)
            {
                return (string)localizationService.Localize(this.Name, this.Name);
            }
            return this.Name;
        }
    }

    public MinorEmpire MinorEmpire { get; set; }

    public StaticString MinorEmpireFactionName { get; internal set; }

    public string Name { get; private set; }

    public PointOfInterest[] PointOfInterests { get; set; }

    [XmlElement(ElementName = "UserDefinedName")]
    public string UserDefinedName
    {
        get
        {
            return this.userDefinedName;
        }
        set
        {
            // The event fires only on a real change. ReadXml sets the field directly, so loading
            // raises no event.
            if (this.userDefinedName != value)
            {
                this.userDefinedName = value;
                this.OnUserDefinedNameChange();
            }
        }
    }

    public WorldPosition[] WorldPositions { get; set; }

    public void Dispose()
    {
        this.Dispose(true);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.MinorEmpire = null;
            // Every point of interest is disposed before the array is replaced with an empty one.
            // Frontiers and WorldPositions are left untouched.
            for (int i = 0; i < this.PointOfInterests.Length; i++)
            {
                this.PointOfInterests[i].Dispose();
            }
            this.PointOfInterests = new PointOfInterest[0];
            this.City = null;
            this.Borders = new Border[0];
        }
    }

    protected virtual void OnUserDefinedNameChange()
    {
        // Copying to a local is not done, so the null check and the call read the event field
        // twice.
        if (this.UserDefinedNameChange != null)
        {
            this.UserDefinedNameChange(this, EventArgs.Empty);
        }
    }

    public partial class Border : IBinarySerializable
    {
        public Border()
        {
            // A neighbour index of -1 means no neighbour has been read yet.
            this.NeighbourRegionIndex = -1;
            this.WorldPositions = new WorldPosition[0];
        }

        void IBinarySerializable.Deserialize(BinaryReader reader)
        {
            // A border record is a 16-bit neighbour index, a 32-bit count, then a pair of 32-bit x
            // and z values for each position.
            this.NeighbourRegionIndex = (int)reader.ReadInt16();
            int positionCount = reader.ReadInt32();
            this.WorldPositions = new WorldPosition[positionCount];
            for (int i = 0; i < this.WorldPositions.Length; i++)
            {
                int x = reader.ReadInt32();
                int z = reader.ReadInt32();
                this.WorldPositions[i] = new WorldPosition(x, z);
            }
        }

        void IBinarySerializable.Serialize(BinaryWriter writer)
        {
            throw new NotSupportedException();
        }

        public int NeighbourRegionIndex { get; private set; }

        public WorldPosition[] WorldPositions { get; private set; }
    }

    public partial class Frontier : IBinarySerializable
    {
        public Frontier()
        {
            this.NeighbourRegionIndex = -1;
            this.Vertices = new Vector3[0];
        }

        void IBinarySerializable.Deserialize(BinaryReader reader)
        {
            // A frontier record is a 16-bit neighbour index, a 32-bit count, then three
            // single-precision floats per vertex, read in x, y, z order.
            this.NeighbourRegionIndex = (int)reader.ReadInt16();
            int vertexCount = reader.ReadInt32();
            this.Vertices = new Vector3[vertexCount];
            for (int i = 0; i < this.Vertices.Length; i++)
            {
                float x = reader.ReadSingle();
                float y = reader.ReadSingle();
                float z = reader.ReadSingle();
                this.Vertices[i] = new Vector3(x, y, z);
            }
        }

        void IBinarySerializable.Serialize(BinaryWriter writer)
        {
            throw new NotSupportedException();
        }

        public int NeighbourRegionIndex { get; private set; }

        public Vector3[] Vertices { get; private set; }
    }
}
