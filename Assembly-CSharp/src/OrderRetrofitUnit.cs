/*
 * Order to retrofit units, carrying their GUIDs plus the retrofit costs and resource stocks. Pack
 * writes three sections in a fixed order, each one a 32-bit count followed by its entries. A null
 * array is written as a count of zero, so Unpack yields an empty array rather than null. Each cost
 * is prefixed with its runtime type's full name so that Unpack can recreate the concrete type
 * before it deserializes its own data.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderRetrofitUnit : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderRetrofitUnit";

	public OrderRetrofitUnit(int empireIndex, params GameEntityGUID[] unitGuids) : base(empireIndex)
	{
		this.UnitGuids = unitGuids;
	}

	public override StaticString Path
	{
		get
		{
			return OrderRetrofitUnit.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Golem)]
	public ConstructionResourceStock[] ResourceStocks { get; set; }

	[Order.Flow(Order.Control.Golem)]
	public IConstructionCost[] RetrofitCosts { get; set; }

	[Order.Flow(Order.Control.Local)]
	public GameEntityGUID[] UnitGuids { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((this.UnitGuids != null) ? this.UnitGuids.Length : 0);
		if (this.UnitGuids != null)
		{
			for (int i = 0; i < this.UnitGuids.Length; i++)
			{
				writer.Write(this.UnitGuids[i]);
			}
		}
		writer.Write((this.RetrofitCosts != null) ? this.RetrofitCosts.Length : 0);
		if (this.RetrofitCosts != null)
		{
			for (int j = 0; j < this.RetrofitCosts.Length; j++)
			{
				IConstructionCost constructionCost = this.RetrofitCosts[j];
				// The full name carries no assembly qualifier, so Type.GetType in Unpack resolves
				// it only from the calling assembly or the core library.
				writer.Write(constructionCost.GetType().FullName);
				constructionCost.Serialize(writer);
			}
		}
		writer.Write((this.ResourceStocks != null) ? this.ResourceStocks.Length : 0);
		if (this.ResourceStocks != null)
		{
			for (int k = 0; k < this.ResourceStocks.Length; k++)
			{
				ConstructionResourceStock constructionResourceStock = this.ResourceStocks[k];
				constructionResourceStock.Serialize(writer);
			}
		}
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", empire: {0}", this.EmpireIndex);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		int unitCount = reader.ReadInt32();
		OrderRetrofitUnit.CheckCount(reader, unitCount, sizeof(ulong));
		this.UnitGuids = new GameEntityGUID[unitCount];
		for (int i = 0; i < this.UnitGuids.Length; i++)
		{
			this.UnitGuids[i] = reader.ReadUInt64();
		}
		int costCount = reader.ReadInt32();
		// Cost entries vary in size, so 1 byte per entry serves as the smallest possible size for
		// the remaining-bytes check.
		OrderRetrofitUnit.CheckCount(reader, costCount, 1);
		this.RetrofitCosts = new IConstructionCost[costCount];
		for (int j = 0; j < this.RetrofitCosts.Length; j++)
		{
			string typeName = reader.ReadString();
			Type type = Type.GetType(typeName);
			// Rejects names that resolve to nothing, to an abstract type, or to a type that does
			// not implement IConstructionCost, so only concrete cost types are instantiated.
			if (type == null || type.IsAbstract || !typeof(IConstructionCost).IsAssignableFrom(type))
			{
				throw new InvalidOperationException("Invalid construction cost type.");
			}
			// Activator.CreateInstance needs a public parameterless constructor on the resolved
			// type.
			this.RetrofitCosts[j] = (Activator.CreateInstance(type) as IConstructionCost);
			this.RetrofitCosts[j].Deserialize(reader);
		}
		int stockCount = reader.ReadInt32();
		OrderRetrofitUnit.CheckCount(reader, stockCount, 1);
		this.ResourceStocks = new ConstructionResourceStock[stockCount];
		for (int k = 0; k < this.ResourceStocks.Length; k++)
		{
			// Each stock is created with an empty name and then filled from the stream by
			// Deserialize.
			this.ResourceStocks[k] = new ConstructionResourceStock(StaticString.Empty);
			this.ResourceStocks[k].Deserialize(reader);
		}
	}

	private static void CheckCount(BinaryReader reader, int count, int elementSize)
	{
		if (count < 0 || (reader.BaseStream.CanSeek && (long)count * elementSize > reader.BaseStream.Length - reader.BaseStream.Position))
		{
			throw new EndOfStreamException("Invalid element count.");
		}
	}
}
