/*
 * Reports the end of an encounter at a city, carrying the attacking empire's index and the city's
 * GUID. Pack writes the index as a 32-bit int and then the GUID as a 64-bit integer, and Unpack
 * reads them back in that order.
 */
using System.IO;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderCityEncounterEnd : Order
{
	public OrderCityEncounterEnd(int attackerEmpireIndex, GameEntityGUID cityGuid)
	{
		this.AttackerEmpireIndex = attackerEmpireIndex;
		this.CityGUID = cityGuid;
	}

	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderCityEncounterEnd");

	[Order.Flow(Order.Control.NeedResource)]
	public int AttackerEmpireIndex { get; set; }

	[Order.Flow(Order.Control.NeedResource)]
	public GameEntityGUID CityGUID { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderCityEncounterEnd.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);

		writer.Write(this.AttackerEmpireIndex);
		writer.Write((ulong)this.CityGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);

		this.AttackerEmpireIndex = reader.ReadInt32();
		this.CityGUID = (GameEntityGUID)reader.ReadUInt64();
	}
}
