/*
 * Describes one river as an id, a type name and an ordered list of grid positions, and writes and
 * reads it in the same binary layout, so a saved river loads back unchanged except for its type
 * name, which is never stored.
 */
using System.IO;
using Cyrotor;
using Cyrotor.IO;

public class WorldRiver : IBinarySerializable
{
    public WorldRiver()
    {
        Id = -1;
        RiverPositions = new WorldPosition[0];
        RiverTypeName = "NormalRiver";
    }

    public short Id { get; private set; }
    public WorldPosition[] RiverPositions { get; private set; }
    public StaticString RiverTypeName { get; set; }

    public void Deserialize(BinaryReader reader)
    {
        // The id is stored as a 32-bit integer and cut to short on read, matching the int cast in
        // Serialize.
        this.Id = (short)reader.ReadInt32();
        int numberOfRiverPosition = reader.ReadInt32();
        this.RiverPositions = new WorldPosition[numberOfRiverPosition];
        for (int i = 0; i < numberOfRiverPosition; ++i)
        {
            int row = reader.ReadInt32();
            int column = reader.ReadInt32();
            this.RiverPositions[i] = new WorldPosition(row, column);
        }
    }

    public void Serialize(BinaryWriter writer)
    {
        writer.Write((int)Id);
        writer.Write(RiverPositions.Length);
        for (int i = 0; i < RiverPositions.Length; ++i)
        {
            int row = RiverPositions[i].Row;
            int column = RiverPositions[i].Column;
            writer.Write((int)row);
            writer.Write((int)column);
        }
    }
}
