/*
 * Order on the DepartmentOfIndustry path that queues a constructible element in a context,
 * optionally at a world position and with a tag. The constructor records the element's name, or a
 * unit design's full name, and sets the construction identifier to zero.
 * ConstructionGameEntityGUID and ResourceStocks are Authority-tagged and have public setters. Pack
 * and Unpack use one fixed order: context, construction id, name, counted stock list, row, column,
 * tag.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderQueueConstruction : Order
{
	public OrderQueueConstruction(int empireIndex, GameEntityGUID contextGUID, DepartmentOfIndustry.ConstructibleElement constructibleElement, StaticString tag) : base(empireIndex)
	{
		this.ContextGUID = contextGUID;
		this.ConstructionGameEntityGUID = GameEntityGUID.Zero;
		this.ConstructibleElementName = constructibleElement.Name;
		this.Tag = tag;

		// A UnitDesign is identified by FullName rather than Name, overwriting the value assigned
		// just above.
		UnitDesign unitDesign = constructibleElement as UnitDesign;

		if (unitDesign != null)
		{
			this.ConstructibleElementName = unitDesign.FullName;
		}
	}

	/// <summary>
	/// Without this overload WorldPosition keeps its default value, which Pack still writes.
	/// </summary>
	public OrderQueueConstruction(int empireIndex, GameEntityGUID contextGUID, DepartmentOfIndustry.ConstructibleElement constructibleElement, WorldPosition worldPosition, StaticString tag) : this(empireIndex, contextGUID, constructibleElement, tag)
	{
		this.WorldPosition = worldPosition;
	}

	[Order.Flow(Order.Control.User)]
	public StaticString Tag
	{
		get;
		private set;
	}

	[Order.Flow(Order.Control.User)]
	public GameEntityGUID ContextGUID
	{
		get;
		private set;
	}

	[Order.Flow(Order.Control.User)]
	public StaticString ConstructibleElementName
	{
		get;
		private set;
	}

	[Order.Flow(Order.Control.Authority)]
	public GameEntityGUID ConstructionGameEntityGUID
	{
		get;
		set;
	}

	public override StaticString Path
	{
		get
		{
			return AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Authority)]
	public ConstructionResourceStock[] ResourceStocks
	{
		get;
		set;
	}

	[Order.Flow(Order.Control.User)]
	public WorldPosition WorldPosition
	{
		get;
		private set;
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", context guid: {0:X8}, constructible element guid: {1:X8}, constructible element name: {2}", this.ContextGUID, this.ConstructionGameEntityGUID, this.ConstructibleElementName);
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.ContextGUID);
		writer.Write((ulong)this.ConstructionGameEntityGUID);
		writer.Write(this.ConstructibleElementName);
		// A null stock list is packed as count 0, so Unpack produces an empty array, never null.
		if (this.ResourceStocks == null)
		{
			writer.Write(0);
		}
		else
		{
			writer.Write(this.ResourceStocks.Length);
			for (int i = 0; i < this.ResourceStocks.Length; i++)
			{
				writer.Write(this.ResourceStocks[i].PropertyName);
				writer.Write(this.ResourceStocks[i].Stock);
			}
		}
		// Unpack reads these back as two Int16 values, row first, then column.
		writer.Write(this.WorldPosition.Row);
		writer.Write(this.WorldPosition.Column);
		writer.Write(this.Tag);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ContextGUID = (GameEntityGUID)reader.ReadUInt64();
		this.ConstructionGameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
		this.ConstructibleElementName = reader.ReadString();
		// Each stock entry takes at least 5 bytes: a 1-byte string length prefix plus a 4-byte
		// float. A count of 20 therefore needs 100 bytes left on a seekable stream.
		int stockCount = ReadCount(reader, 5);
		this.ResourceStocks = new ConstructionResourceStock[stockCount];
		for (int i = 0; i < this.ResourceStocks.Length; i++)
		{
			ConstructionResourceStock constructionResourceStock = new ConstructionResourceStock(reader.ReadString());
			constructionResourceStock.Stock = reader.ReadSingle();
			this.ResourceStocks[i] = constructionResourceStock;
		}
		short p = reader.ReadInt16();
		short q = reader.ReadInt16();
		this.WorldPosition = new WorldPosition(p, q);
		this.Tag = new StaticString(reader.ReadString());
	}

	/// <summary>
	/// Works as in OrderAssignPopulation: negative counts always fail, and oversized counts fail
	/// only when the stream can seek.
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

	public static StaticString AuthenticationPath = "DepartmentOfIndustry/OrderQueueConstruction";
}
