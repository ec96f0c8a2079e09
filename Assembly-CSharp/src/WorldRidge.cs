/*
 * Ridge stored as an array of world positions, with a binary form of an Int32 count followed by
 * row and column Int32 pairs.
 */
using Cyrotor.IO;

public class WorldRidge : IBinarySerializable
{
	public WorldRidge()
	{
		this.RidgePositions = new WorldPosition[0];
	}

	public WorldPosition[] RidgePositions { get; private set; }

	public void Deserialize(System.IO.BinaryReader reader)
	{
		// Reads in the order Serialize writes; for example, two positions take 4 + 2 × 8 = 20
		// bytes.
		int count = reader.ReadInt32();
		this.RidgePositions = new WorldPosition[count];
		for (int i = 0; i < count; i++)
		{
			int row = reader.ReadInt32();
			int column = reader.ReadInt32();
			this.RidgePositions[i] = new WorldPosition(row, column);
		}
	}

	public void Serialize(System.IO.BinaryWriter writer)
	{
		writer.Write(this.RidgePositions.Length);
		for (int index = 0; index < this.RidgePositions.Length; index++)
		{
			int row = this.RidgePositions[index].Row;
			int column = this.RidgePositions[index].Column;

			writer.Write(row);
			writer.Write(column);
		}
	}
}
