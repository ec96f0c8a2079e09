/*
 * A network order saying a contender in an encounter is ready for battle, sent on its GameServer
 * path. After the base data, Pack writes the encounter GUID and then the contender GUID as ulongs.
 * Unpack reads them back in the same order, so both methods must change together.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderReadyForBattle : Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderReadyForBattle";

	[Flow(Order.Control.Network)]
	public GameEntityGUID ContenderGUID { get; set; }

	[Flow(Order.Control.Network)]
	public GameEntityGUID EncounterGUID { get; set; }

	public override StaticString Path => AuthenticationPath;

	public OrderReadyForBattle(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid)
	{
		EncounterGUID = encounterGuid;
		ContenderGUID = contenderGuid;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)EncounterGUID);
		writer.Write((ulong)ContenderGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		ContenderGUID = (GameEntityGUID)reader.ReadUInt64();
	}
}
