/*
 * Holds a biome type id and name read from binary map data; writing is not supported.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.IO;

public class BiomeTypeName : IBinarySerializable
{
    public BiomeTypeName()
    {
        // -1 marks an unread record; after Deserialize it lies in 0 to 255, since only one byte is
        // read.
        this.TypeValue = -1;
        this.Value = string.Empty;
    }

    public int TypeValue { get; private set;}
    public StaticString Value { get; private set; }

    void IBinarySerializable.Deserialize(BinaryReader reader)
    {
        if (reader == null)
        {
            throw new ArgumentNullException("reader");
        }

        this.TypeValue = reader.ReadByte();
        this.Value = reader.ReadString();
    }

    void IBinarySerializable.Serialize(BinaryWriter writer)
    {
        throw new NotSupportedException();
    }
}
