/*
 * A network order reporting that a contender has finished deploying in an encounter, sent on its
 * GameServer path. After the base data, it packs the encounter GUID and then the contender GUID as
 * ulongs. Unpack reads them in the same order, since the stream holds nothing that marks which
 * field is which.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderSetDeploymentFinished : Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderSetDeploymentFinished";

	[Flow(Order.Control.Network)]
	public GameEntityGUID ContenderGUID { get; set; }

	[Flow(Order.Control.Network)]
	public GameEntityGUID EncounterGUID { get; set; }

	public override StaticString Path => AuthenticationPath;

	public OrderSetDeploymentFinished(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid)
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
