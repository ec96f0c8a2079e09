/*
 * Carries a city founding between client and server as an order: the caller gives only the
 * position, and the remaining properties travel in the same packed stream. Pack and Unpack must
 * stay in step. The stream holds the base data, the position's row and column, and the city and
 * district GUIDs as 64-bit integers. Four type names follow as strings, then a 16-bit count with
 * that many district records, then a 16-bit count with that many free improvements.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Founds a city of the empire at a position without a settler army; the server fills the GUIDs, the tile names, the
/// districts around it and the free improvements.
/// </summary>
public class OrderCreateCity : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderCreateCity";

	/// <summary>
	/// Only the position comes from the caller; the other properties keep their defaults until they
	/// are set or unpacked.
	/// </summary>
	public OrderCreateCity(int empireIndex, WorldPosition worldPosition)
		: base(empireIndex)
	{
		this.WorldPosition = worldPosition;
	}

	[Order.Flow(Order.Control.SetByServer)]
	public StaticString AnomalyTypeName { get; set; }

	[Order.Flow(Order.Control.SetByServer)]
	public StaticString BiomeTypeName { get; set; }

	[Order.Flow(Order.Control.SetByServer)]
	public OrderCreateCity.DistrictDescriptor[] DistrictDescriptors { get; set; }

	[Order.Flow(Order.Control.SetByServer)]
	public GameEntityGUID DistrictEntityGUID { get; set; }

	[Order.Flow(Order.Control.SetByServer)]
	public OrderCreateCity.FreeCityImprovement[] FreeCityImprovements { get; set; }

	[Order.Flow(Order.Control.SetByServer)]
	public GameEntityGUID GameEntityGUID { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderCreateCity.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.SetByServer)]
	public StaticString RiverTypeName { get; set; }

	[Order.Flow(Order.Control.SetByServer)]
	public StaticString TerrainTypeName { get; set; }

	[Order.Flow(Order.Control.Immutable)]
	public WorldPosition WorldPosition { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// Unpack reads row and column back as two 16-bit integers, so both sides must keep this
		// order.
		writer.Write(this.WorldPosition.Row);
		writer.Write(this.WorldPosition.Column);
		// GUIDs travel as unsigned 64-bit integers; Unpack assigns ReadUInt64 straight back to the
		// GUID properties.
		writer.Write((ulong)this.GameEntityGUID);
		writer.Write((ulong)this.DistrictEntityGUID);
		// BinaryWriter.Write(string) throws on null, so an unset name is written as an empty
		// string and every later field keeps its place in the stream.
		writer.Write((this.TerrainTypeName == null) ? string.Empty : this.TerrainTypeName.ToString());
		writer.Write((this.AnomalyTypeName == null) ? string.Empty : this.AnomalyTypeName.ToString());
		writer.Write((this.BiomeTypeName == null) ? string.Empty : this.BiomeTypeName.ToString());
		writer.Write((this.RiverTypeName == null) ? string.Empty : this.RiverTypeName.ToString());
		// A null array is packed as a count of 0; Unpack always allocates an array, so it comes
		// back empty rather than null.
		int count = (this.DistrictDescriptors == null) ? 0 : this.DistrictDescriptors.Length;
		writer.Write((short)count);
		for (int index = 0; index < count; index++)
		{
			DistrictDescriptor descriptor = this.DistrictDescriptors[index];
			writer.Write((ulong)descriptor.GameEntityGUID);
			// The district type travels as a 16-bit integer and is cast back to DistrictType on
			// unpack.
			writer.Write((short)descriptor.DistrictType);
			writer.Write(descriptor.WorldPosition.Row);
			writer.Write(descriptor.WorldPosition.Column);
			writer.Write((descriptor.TerrainTypeName == null) ? string.Empty : descriptor.TerrainTypeName.ToString());
			writer.Write((descriptor.AnomalyTypeName == null) ? string.Empty : descriptor.AnomalyTypeName.ToString());
			writer.Write((descriptor.BiomeTypeName == null) ? string.Empty : descriptor.BiomeTypeName.ToString());
			writer.Write((descriptor.RiverTypeName == null) ? string.Empty : descriptor.RiverTypeName.ToString());
		}

		count = (this.FreeCityImprovements == null) ? 0 : this.FreeCityImprovements.Length;
		// Same count-then-records layout as the districts, with one GUID and one name per
		// improvement.
		writer.Write((short)count);
		for (int index = 0; index < count; index++)
		{
			writer.Write((ulong)this.FreeCityImprovements[index].GameEntityGUID);
			writer.Write(this.FreeCityImprovements[index].FreeCityImprovementName.ToString());
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		short row = reader.ReadInt16();
		short column = reader.ReadInt16();
		this.WorldPosition = new WorldPosition(row, column);
		this.GameEntityGUID = reader.ReadUInt64();
		this.DistrictEntityGUID = reader.ReadUInt64();
		this.TerrainTypeName = reader.ReadString();
		this.AnomalyTypeName = reader.ReadString();
		this.BiomeTypeName = reader.ReadString();
		this.RiverTypeName = reader.ReadString();
		// The 16-bit count read here sizes the array before its records are read.
		this.DistrictDescriptors = new OrderCreateCity.DistrictDescriptor[(int)reader.ReadInt16()];
		for (int index = 0; index < this.DistrictDescriptors.Length; index++)
		{
			// Indexing an array of structs yields the stored element itself, so these property
			// sets change the array and no copy is needed.
			this.DistrictDescriptors[index].GameEntityGUID = reader.ReadUInt64();
			this.DistrictDescriptors[index].DistrictType = (DistrictType)reader.ReadInt16();
			row = reader.ReadInt16();
			column = reader.ReadInt16();
			this.DistrictDescriptors[index].WorldPosition = new WorldPosition(row, column);
			this.DistrictDescriptors[index].TerrainTypeName = reader.ReadString();
			this.DistrictDescriptors[index].AnomalyTypeName = reader.ReadString();
			this.DistrictDescriptors[index].BiomeTypeName = reader.ReadString();
			this.DistrictDescriptors[index].RiverTypeName = reader.ReadString();
		}

		// Each free improvement is read as a GUID and then a name, the order in which Pack writes
		// them.
		this.FreeCityImprovements = new OrderCreateCity.FreeCityImprovement[(int)reader.ReadInt16()];
		for (int index = 0; index < this.FreeCityImprovements.Length; index++)
		{
			this.FreeCityImprovements[index].GameEntityGUID = reader.ReadUInt64();
			this.FreeCityImprovements[index].FreeCityImprovementName = reader.ReadString();
		}
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", empire: {0}, city guid: {1:X8}, position: {2}", this.EmpireIndex, this.GameEntityGUID, this.WorldPosition);
	}

	/// <summary>
	/// A district of the new city: its GUID (zero for a tile that gets none), type, tile and the tile's type names.
	/// </summary>
	public struct DistrictDescriptor
	{
		public GameEntityGUID GameEntityGUID { get; set; }

		public DistrictType DistrictType { get; set; }

		public WorldPosition WorldPosition { get; set; }

		public StaticString TerrainTypeName { get; set; }

		public StaticString AnomalyTypeName { get; set; }

		public StaticString BiomeTypeName { get; set; }

		public StaticString RiverTypeName { get; set; }
	}

	/// <summary>
	/// A city improvement that the new city gets for free, with the GUID it takes.
	/// </summary>
	public struct FreeCityImprovement
	{
		public GameEntityGUID GameEntityGUID { get; set; }

		public StaticString FreeCityImprovementName { get; set; }
	}
}
