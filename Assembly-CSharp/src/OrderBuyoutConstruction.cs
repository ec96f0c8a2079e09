/*
 * Order on the DepartmentOfIndustry path to buy out a construction in a city, carrying the city as
 * ContextGUID, the construction identifier and a BuyoutCost. Pack writes the construction id, then
 * the city id, then the cost, and Unpack reads the same sequence. BuyoutCost is set separately,
 * not by the constructor.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderBuyoutConstruction : Order
{
	public OrderBuyoutConstruction(int empireIndex, GameEntityGUID cityGUID, GameEntityGUID constructionGUID) : base(empireIndex)
	{
		// The constructor takes the city before the construction, but the packed form puts the
		// construction first.
		ConstructionGameEntityGUID = constructionGUID;
		ContextGUID = cityGUID;
	}

	public GameEntityGUID ContextGUID
	{
		get;
		private set;
	}

	public GameEntityGUID ConstructionGameEntityGUID
	{
		get;
		private set;
	}

	public override StaticString Path
	{
		get
		{
			return AuthenticationPath;
		}
	}

	public float BuyoutCost
	{
		get;
		set;
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", city guid: {0:X8}, contruction guid: {1:X8}, buyout cost: {2}", this.ContextGUID, this.ConstructionGameEntityGUID, this.BuyoutCost);
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)ConstructionGameEntityGUID);
		writer.Write((ulong)ContextGUID);
		writer.Write(BuyoutCost);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		ConstructionGameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
		ContextGUID = (GameEntityGUID)reader.ReadUInt64();
		BuyoutCost = reader.ReadSingle();
	}

	public static StaticString AuthenticationPath = "DepartmentOfIndustry/OrderBuyoutConstruction";
}
