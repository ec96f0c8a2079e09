/*
 * Holds a planned army route as the tiles it crosses (WorldPositions) plus ControlPoints, ushort
 * indices into those tiles. Build fills the route from a pathfinding result for a number of turns.
 * Step then produces each shorter route that remains as the army advances. The same two arrays are
 * saved to XML by ReadXml and WriteXml, and to binary by Pack and Unpack. Both formats store each
 * array as a length followed by its elements, positions first.
 */
using System;
using System.IO;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class WorldPath : IXmlSerializable
{
    public WorldPath()
    {
        this.ControlPoints = new ushort[0];
        this.WorldPositions = new WorldPosition[0];
    }

    #region IXmlSerializable implementation

    public void ReadXml(XmlReader reader)
    {
        // Enters the enclosing element. The Length attribute of each list is read before entering
        // that list's element, matching where WriteXml writes it.
        reader.ReadStartElement();
        int length = reader.GetAttribute<int>("Length");
        reader.ReadStartElement("WorldPositions");
        this.WorldPositions = new WorldPosition[length];
        if (length > 0)
        {
            for (int i = 0; i < length; i++)
            {
                reader.ReadElementSerializable("WorldPosition", ref this.WorldPositions[i]);
            }
        }
        reader.ReadEndElement("WorldPositions");
        length = reader.GetAttribute<int>("Length");
        reader.ReadStartElement("ControlPoints");
        this.ControlPoints = new ushort[length];
        if (length > 0)
        {
            for (int i = 0; i < length; i++)
            {
                this.ControlPoints[i] = (ushort)reader.ReadElementString<ushort>("ControlPoint");
            }
        }
        reader.ReadEndElement("ControlPoints");
    }

    public void WriteXml(XmlWriter writer)
    {
        writer.WriteStartElement("WorldPositions");
        writer.WriteAttributeString("Length", this.WorldPositions.Length);
        for (int i = 0; i < this.WorldPositions.Length; i++)
        {
            writer.WriteElementSerializable("WorldPosition", ref this.WorldPositions[i]);
        }
        writer.WriteEndElement();
        writer.WriteStartElement("ControlPoints");
        writer.WriteAttributeString("Length", this.ControlPoints.Length);
        for (int i = 0; i < this.ControlPoints.Length; i++)
        {
            writer.WriteElementString("ControlPoint", (ushort)this.ControlPoints[i]);
        }
        writer.WriteEndElement();
    }

    #endregion

    /// <summary>
    /// Returns a new path and leaves this one unchanged. The first control point is dropped and the
    /// positions are cut to start at that index. For example, ControlPoints [3, 6] with 8 positions
    /// gives ControlPoints [6] and the 5 positions from index 3. With one control point or none,
    /// the result is an empty path.
    /// </summary>
    public WorldPath Step()
    {
        WorldPath clone = new WorldPath();
        if ((this.ControlPoints != null) && (this.ControlPoints.Length > 1))
        {
            // suprimer ControlPoints[0]
            clone.ControlPoints = new ushort[this.ControlPoints.Length - 1];
            Array.Copy(this.ControlPoints, 1, clone.ControlPoints, 0, this.ControlPoints.Length - 1);

            //nouvelle taille de la table de worldPosition
            int worldPositionsLength = WorldPositions.Length - ControlPoints[0];
            clone.WorldPositions = new WorldPosition[worldPositionsLength];
            Array.Copy(this.WorldPositions, this.ControlPoints[0], clone.WorldPositions, 0, worldPositionsLength);
        }
        return clone;
    }

    /// <summary>
    /// An empty path gives WorldPosition.Invalid rather than throwing.
    /// </summary>
    public WorldPosition Destination
    {
        get
        {
            if (this.WorldPositions.Length == 0)
            {
                return WorldPosition.Invalid;
            }

            return this.WorldPositions[this.WorldPositions.Length - 1];
        }
    }

    public ushort[] ControlPoints { get; private set; }

    public bool IsValid
    {
        get
        {
            // Testing Length first is required: Origin indexes element 0 and would throw on an
            // empty path.
            if ((this.Length == 0) || (this.Origin == this.Destination))
            {
                return false;
            }

            return true;
        }
    }

    public int Length
    {
        get
        {
            return this.WorldPositions.Length;
        }
    }

    /// <summary>
    /// Throws on an empty path; check Length or IsValid first.
    /// </summary>
    public WorldPosition Origin
    {
        get
        {
            return this.WorldPositions[0];
        }
    }

    public PathfindingContext PathfindingContext { get; private set; }

    /// <summary>
    /// Counts the positions up to and including the first control point, so ControlPoints[0] = 3
    /// gives 4. With no control points it is the whole length.
    /// </summary>
    public int ShortestLength
    {
        get
        {
            if (this.ControlPoints != null && this.ControlPoints.Length > 0)
            {
                return this.ControlPoints[0] + 1;
            }
            return this.Length;
        }
    }

    public WorldPosition[] WorldPositions { get; private set; }

    /// <summary>
    /// A null result or a negative turn count throws. Zero turns only empties both arrays and
    /// leaves PathfindingContext as it was. The movement points come from the given object's
    /// Movement and MaximumMovement properties.
    /// </summary>
    public void Build(SimulationObjectWrapper simulationObjectWrapper, PathfindingResult pathfindingResult, int numberOfTurns, bool infiniteMovement = false)
    {
        if (pathfindingResult == null)
        {
            throw new ArgumentNullException("pathfindingResult");
        }
        if (numberOfTurns < 0)
        {
            throw new ArgumentException("numberOfTurns");
        }
        if (numberOfTurns == 0)
        {
            this.Clear();
            return;
        }
        this.PathfindingContext = new PathfindingContext(pathfindingResult.PathfindingContext);
        this.PathfindingContext.CurrentMovementPoints = simulationObjectWrapper.GetPropertyValue(SimulationProperties.Movement);
        float gameEntityMaximumMovementPoints = simulationObjectWrapper.GetPropertyValue(SimulationProperties.MaximumMovement);
        // Infinite movement sets both current and maximum movement to a flat 100 before the
        // control points are computed.
        if (infiniteMovement)
        {
            gameEntityMaximumMovementPoints = 100f;
            this.PathfindingContext.CurrentMovementPoints = gameEntityMaximumMovementPoints;
        }

        ushort[] controlPoints;
        WorldPosition[] worldPositions;
        pathfindingResult.ComputeControlPoints(numberOfTurns, PathfindingContext.CurrentMovementPoints, gameEntityMaximumMovementPoints, out worldPositions, out controlPoints);
        this.WorldPositions = worldPositions;
        this.ControlPoints = controlPoints;
    }

    public void Clear()
    {
        this.ControlPoints = new ushort[0];
        this.WorldPositions = new WorldPosition[0];
    }

    public void Pack(BinaryWriter writer)
    {
        writer.Write(this.WorldPositions.Length);
        for (int index = 0; index < this.WorldPositions.Length; index++)
        {
            writer.Write(this.WorldPositions[index].Row);
            writer.Write(this.WorldPositions[index].Column);
        }

        writer.Write(this.ControlPoints.Length);
        for (int index = 0; index < this.ControlPoints.Length; index++)
        {
            writer.Write(this.ControlPoints[index]);
        }
    }

    /// <summary>
    /// Each position is read as two 16-bit values; the control points follow, each as a UInt16.
    /// </summary>
    public void Unpack(BinaryReader reader)
    {
        int worldPositionsLength = ReadLength(reader, 2 * sizeof(short));
        this.WorldPositions = new WorldPosition[worldPositionsLength];
        if (worldPositionsLength > 0)
        {
            for (int index = 0; index < worldPositionsLength; index++)
            {
                short column = reader.ReadInt16();
                short row = reader.ReadInt16();
                this.WorldPositions[index] = new WorldPosition(column, row);
            }
        }

        int controlPointsLength = ReadLength(reader, sizeof(ushort));
        this.ControlPoints = new ushort[controlPointsLength];
        if (controlPointsLength > 0)
        {
            for (int index = 0; index < controlPointsLength; index++)
            {
                this.ControlPoints[index] = reader.ReadUInt16();
            }
        }
    }

    /// <summary>
    /// Rejects negative counts. On a seekable stream it also rejects counts larger than the
    /// remaining bytes can hold. With 10 bytes left and 4-byte elements, at most 2 fit, so a count
    /// of 3 throws EndOfStreamException before anything is allocated. Streams that cannot seek skip
    /// this check.
    /// </summary>
    private static int ReadLength(BinaryReader reader, int elementSize)
    {
        int length = reader.ReadInt32();
        if (length < 0)
        {
            throw new IOException("Invalid array length.");
        }

        Stream stream = reader.BaseStream;
        if (stream != null && stream.CanSeek && length > (stream.Length - stream.Position) / elementSize)
        {
            throw new EndOfStreamException();
        }

        return length;
    }
}
