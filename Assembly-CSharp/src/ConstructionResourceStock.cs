/*
 * Pairs a property name with a float stock amount and binary-serializes them as a length-prefixed
 * string followed by a 4-byte single.
 */
using System.IO;
using Cyrotor;
using Cyrotor.IO;

public class ConstructionResourceStock : IBinarySerializable
{
	public ConstructionResourceStock(StaticString propertyName)
	{
		PropertyName = propertyName;
	}

	public StaticString PropertyName
	{
		get;
		set;
	}

	public float Stock
	{
		get;
		set;
	}

	/// <summary>
	/// Reads in the same order Serialize writes: name first, then stock.
	/// </summary>
	public void Deserialize(BinaryReader reader)
	{
		PropertyName = reader.ReadString();
		Stock = reader.ReadSingle();
	}

	public void Serialize(BinaryWriter writer)
	{
		writer.Write(PropertyName.ToString());
		writer.Write(Stock);
	}
}
