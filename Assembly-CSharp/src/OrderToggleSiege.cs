/*
 * Carries a siege toggle for one empire's army against a city. Pack writes the city GUID, then the
 * army GUID, then the flag, all after the base data, and Unpack reads them back in that same
 * order. The two methods must therefore change together.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderToggleSiege : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderToggleSiege";

	[Flow(Control.Server)]
	public GameEntityGUID ArmyGuid { get; set; }

	[Flow(Control.Server)]
	public GameEntityGUID CityGuid { get; set; }

	/// <summary>
	/// True starts the siege; false lifts it.
	/// </summary>
	[Flow(Control.Server)]
	public bool State { get; set; }

	public override StaticString Path => AuthenticationPath;

	public OrderToggleSiege(int empireIndex, GameEntityGUID cityGuid, GameEntityGUID armyGuid, bool state)
		: base(empireIndex)
	{
		CityGuid = cityGuid;
		ArmyGuid = armyGuid;
		State = state;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)CityGuid);
		writer.Write((ulong)ArmyGuid);
		writer.Write(State);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		CityGuid = (GameEntityGUID)reader.ReadUInt64();
		ArmyGuid = (GameEntityGUID)reader.ReadUInt64();
		State = reader.ReadBoolean();
	}
}
