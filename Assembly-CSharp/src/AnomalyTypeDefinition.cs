/*
 * Reads an anomaly type id, name and position list from binary map data; writing is not supported.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.IO;

public class AnomalyTypeDefinition : IBinarySerializable
{
    public AnomalyTypeDefinition()
    {
        WorldPositions = new WorldPosition[0];
    }

    void IBinarySerializable.Deserialize(BinaryReader reader)
    {
        TypeValue = reader.ReadInt16();
        Value = reader.ReadString();

        var arrayLength = reader.ReadInt32();

        // Each position is two 16-bit values; reading them moves the reader on to the next record,
        // though WorldPositions itself stays as the constructor set it.
        for (int i = 0; i < arrayLength; i++)
        {
            // Position row
            reader.ReadInt16();

            // Position column
            reader.ReadInt16();
        }
    }

    void IBinarySerializable.Serialize(BinaryWriter writer)
    {
        throw new NotSupportedException();
    }

    public StaticString Value { get; set; }

    public short TypeValue { get; set; }

    public WorldPosition[] WorldPositions { get; set; }
}
