/*
 * Order that extends a city at a tile with a constructible. The caller supplies the city, the
 * constructible and the position, and the exploitation district records are attached afterwards.
 * Pack writes the base data, the city GUID as a 64-bit integer, the element name and the tile's
 * row and column. A 16-bit count follows, then that many records of GUID, row, column and four
 * type names; Unpack reads the same sequence.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Extends a city at one of its exploitation districts once its district improvement is built; the server adds the
/// exploitation districts that the extension brings around it.
/// </summary>
public class OrderCreateDistrictImprovement : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderCreateDistrictImprovement";

	/// <summary>
	/// Only the city's GUID and the element's name are kept, so the order holds no object
	/// references and can be packed; a null city or element throws here.
	/// </summary>
	public OrderCreateDistrictImprovement(int empireIndex, City city, ConstructibleElement constructibleElement, WorldPosition worldPosition)
		: base(empireIndex)
	{
		this.CityGameEntityGUID = city.GUID;
		this.ConstructibleElementName = constructibleElement.Name;
		this.WorldPosition = worldPosition;
	}

	[Order.Flow(Order.Control.Immutable)]
	public GameEntityGUID CityGameEntityGUID { get; set; }

	[Order.Flow(Order.Control.Immutable)]
	public StaticString ConstructibleElementName { get; set; }

	[Order.Flow(Order.Control.SetByServer)]
	public OrderCreateDistrictImprovement.DistrictTypeExploitationDescriptor[] DistrictTypeExploitationDescriptors { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderCreateDistrictImprovement.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Immutable)]
	public WorldPosition WorldPosition { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.CityGameEntityGUID);
		writer.Write((this.ConstructibleElementName == null) ? string.Empty : this.ConstructibleElementName.ToString());
		writer.Write(this.WorldPosition.Row);
		writer.Write(this.WorldPosition.Column);
		// A null array is packed as a count of 0 and comes back from Unpack as an empty array.
		int count = (this.DistrictTypeExploitationDescriptors == null) ? 0 : this.DistrictTypeExploitationDescriptors.Length;
		writer.Write((short)count);
		for (int index = 0; index < count; index++)
		{
			DistrictTypeExploitationDescriptor descriptor = this.DistrictTypeExploitationDescriptors[index];
			writer.Write((ulong)descriptor.GameEntityGUID);
			writer.Write(descriptor.WorldPosition.Row);
			writer.Write(descriptor.WorldPosition.Column);
			// These names are plain strings, so ?? swaps null for an empty string, which
			// BinaryWriter.Write accepts where null would throw.
			writer.Write(descriptor.TerrainTypeName ?? string.Empty);
			writer.Write(descriptor.AnomalyTypeName ?? string.Empty);
			writer.Write(descriptor.BiomeTypeName ?? string.Empty);
			writer.Write(descriptor.RiverTypeName ?? string.Empty);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.CityGameEntityGUID = reader.ReadUInt64();
		this.ConstructibleElementName = reader.ReadString();
		// Row and column come back as 16-bit integers, in the order Pack wrote them.
		short row = reader.ReadInt16();
		short column = reader.ReadInt16();
		this.WorldPosition = new WorldPosition(row, column);
		int count = (int)reader.ReadInt16();
		this.DistrictTypeExploitationDescriptors = new OrderCreateDistrictImprovement.DistrictTypeExploitationDescriptor[count];
		for (int index = 0; index < count; index++)
		{
			// Each record is built in a local copy and stored afterwards; without the store at the
			// end, the array element would stay at its default.
			DistrictTypeExploitationDescriptor descriptor = new DistrictTypeExploitationDescriptor();
			descriptor.GameEntityGUID = reader.ReadUInt64();
			row = reader.ReadInt16();
			column = reader.ReadInt16();
			descriptor.WorldPosition = new WorldPosition(row, column);
			descriptor.TerrainTypeName = reader.ReadString();
			descriptor.AnomalyTypeName = reader.ReadString();
			descriptor.BiomeTypeName = reader.ReadString();
			descriptor.RiverTypeName = reader.ReadString();
			this.DistrictTypeExploitationDescriptors[index] = descriptor;
		}
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", city guid: {0:X8}, position: {1}", this.CityGameEntityGUID, this.WorldPosition);
	}

	/// <summary>
	/// An exploitation district that the extension brings: its GUID, tile and the tile's type names.
	/// </summary>
	public struct DistrictTypeExploitationDescriptor
	{
		public GameEntityGUID GameEntityGUID { get; set; }

		public WorldPosition WorldPosition { get; set; }

		public string TerrainTypeName { get; set; }

		public string AnomalyTypeName { get; set; }

		public string BiomeTypeName { get; set; }

		public string RiverTypeName { get; set; }
	}
}
