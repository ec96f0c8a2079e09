/*
 * An order from an empire to change one empire plan class to a given level. The order also carries
 * a construction element name, a construction GUID and a list of resource stocks. It serializes
 * all of these after the base order data, and Unpack checks the stock count against the bytes left
 * before allocating.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;


public class OrderChangeEmpirePlan : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfPlanificationAndDevelopment/OrderChangeEmpirePlan";

	[Flow(Control.Custom)]
	public StaticString ConstructibleElementName
	{
		get;
		set;
	}

	[Flow(Control.Custom)]
	public GameEntityGUID ConstructionGameEntityGUID
	{
		get;
		set;
	}

	[Flow(Control.Permanent)]
	public StaticString EmpirePlanClass
	{
		get;
		private set;
	}

	[Flow(Control.Permanent)]
	public int EmpirePlanLevel
	{
		get;
		private set;
	}

	public override StaticString Path
	{
		get
		{
			return OrderChangeEmpirePlan.AuthenticationPath;
		}
	}

	[Flow(Control.Custom)]
	public ConstructionResourceStock[] ResourceStocks
	{
		get;
		set;
	}

	/// <summary>
	/// Rejects a null class and a negative level; level 0 is accepted. The optional fields get a
	/// zero GUID, an empty name and an empty stock array, so Pack can write a count of 0 without a
	/// null check.
	/// </summary>
	public OrderChangeEmpirePlan(int empireIndex, StaticString empirePlanClass, int empirePlanLevel) : base(empireIndex)
	{
		if (empirePlanClass == null)
		{
			throw new ArgumentNullException("empirePlanClass");
		}
		if (empirePlanLevel < 0)
		{
			throw new ArgumentOutOfRangeException("empirePlanLevel");
		}
		this.EmpirePlanClass = empirePlanClass;
		this.EmpirePlanLevel = empirePlanLevel;
		this.ConstructionGameEntityGUID = GameEntityGUID.Zero;
		this.ConstructibleElementName = StaticString.Empty;
		this.ResourceStocks = new ConstructionResourceStock[0];
	}

	/// <summary>
	/// After the base data: name, GUID, class, level, then a stock count followed by a name and a
	/// 4-byte float for each stock.
	/// </summary>
	public override void Pack(System.IO.BinaryWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		base.Pack(writer);
		writer.Write((string)this.ConstructibleElementName);
		writer.Write((ulong)this.ConstructionGameEntityGUID);
		writer.Write(this.EmpirePlanClass.ToString());
		writer.Write(this.EmpirePlanLevel);
		writer.Write(this.ResourceStocks.Length);
		for (int i = 0; i < this.ResourceStocks.Length; i++)
		{
			writer.Write((string)this.ResourceStocks[i].PropertyName);
			writer.Write(this.ResourceStocks[i].Stock);
		}
	}

	public override void Unpack(System.IO.BinaryReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		base.Unpack(reader);
		this.ConstructibleElementName = reader.ReadString();
		this.ConstructionGameEntityGUID = reader.ReadUInt64();
		this.EmpirePlanClass = reader.ReadString();
		this.EmpirePlanLevel = reader.ReadInt32();
		int stockCount = reader.ReadInt32();
		// Each stock needs at least 5 bytes: a 1-byte length prefix for an empty name plus a
		// 4-byte float. With 100 bytes left, at most 20 stocks are allowed. Negative counts always
		// fail. On a stream that cannot seek, only the negative check applies.
		if (stockCount < 0 || (reader.BaseStream.CanSeek && stockCount > (reader.BaseStream.Length - reader.BaseStream.Position) / 5L))
		{
			throw new System.IO.EndOfStreamException("Resource stock count exceeds the remaining data.");
		}
		this.ResourceStocks = new ConstructionResourceStock[stockCount];
		for (int i = 0; i < this.ResourceStocks.Length; i++)
		{
			// The constructor argument is evaluated before the initializer, so the name is read
			// before the stock value, matching Pack.
			this.ResourceStocks[i] = new ConstructionResourceStock(reader.ReadString())
			{
				Stock = reader.ReadSingle()
			};
		}
	}
}
