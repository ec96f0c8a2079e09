using System;
using System.IO;
using Cyrotor;
using Cyrotor.IO;

/// <summary>
/// A terrain type id and name of the world's Terrains table, read from the generator's binary map data (a byte and
/// a string, as BiomeTypeName); writing is not supported.
/// </summary>
public class TerrainTypeName : IBinarySerializable
{
	public TerrainTypeName()
	{
		this.TypeValue = -1;
		this.Value = string.Empty;
	}

	public int TypeValue { get; private set; }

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
