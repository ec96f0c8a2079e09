/*
 * Order on the DepartmentOfTheInterior path that sets population values for a city, given as
 * parallel name and value arrays. Pack writes the city id, then each array prefixed by its length.
 * Unpack reads them back in the same order and checks each count through ReadCount before
 * allocating.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderAssignPopulation : Order
{
	public OrderAssignPopulation(int empireIndex, GameEntityGUID cityGuid, StaticString[] populationNames, float[] populationValues) : base(empireIndex)
	{
		CityGuid = cityGuid;
		PopulationNames = populationNames;
		PopulationValues = populationValues;
	}

	public override StaticString Path
	{
		get
		{
			return AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.User)]
	public GameEntityGUID CityGuid
	{
		get;
		set;
	}

	[Order.Flow(Order.Control.User)]
	public StaticString[] PopulationNames
	{
		get;
		set;
	}

	[Order.Flow(Order.Control.User)]
	public float[] PopulationValues
	{
		get;
		set;
	}

	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderAssignPopulation";

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)CityGuid);
		// Both arrays must be non-null here. Their lengths are written separately, so nothing in
		// this code forces them to match.
		writer.Write(PopulationNames.Length);
		for (int i = 0; i < PopulationNames.Length; i++)
		{
			writer.Write(PopulationNames[i].ToString());
		}
		writer.Write(PopulationValues.Length);
		for (int i = 0; i < PopulationValues.Length; i++)
		{
			writer.Write(PopulationValues[i]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		CityGuid = (GameEntityGUID)reader.ReadUInt64();
		int count = ReadCount(reader, 1);
		PopulationNames = new StaticString[count];
		for (int i = 0; i < count; i++)
		{
			PopulationNames[i] = reader.ReadString();
		}
		count = ReadCount(reader, 4);
		PopulationValues = new float[count];
		for (int i = 0; i < count; i++)
		{
			PopulationValues[i] = reader.ReadSingle();
		}
	}

	/// <summary>
	/// Rejects a negative count, and on a seekable stream rejects any count whose minimum size
	/// exceeds the bytes left. A name needs at least 1 byte for its length prefix and a value needs
	/// 4, so 10 values require 40 remaining bytes. The long product avoids int overflow for huge
	/// counts, and non-seekable streams skip the size check.
	/// </summary>
	private static int ReadCount(BinaryReader reader, int minElementSize)
	{
		int count = reader.ReadInt32();
		if (count < 0)
		{
			throw new InvalidDataException("Negative element count.");
		}
		Stream stream = reader.BaseStream;
		if (stream.CanSeek && (long)count * minElementSize > stream.Length - stream.Position)
		{
			throw new InvalidDataException("Element count exceeds remaining data.");
		}
		return count;
	}
}
