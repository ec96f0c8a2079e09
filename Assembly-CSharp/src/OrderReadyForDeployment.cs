/*
 * A network order marking a contender as ready for deployment in an encounter, along with the
 * encounter option that contender chose. Pack writes the encounter GUID, then the contender GUID,
 * then the choice after the base data. Unpack must read them in exactly that order, because the
 * fields carry no tags.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderReadyForDeployment : Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderReadyForDeployment";

	[Flow(Order.Control.Network)]
	public GameEntityGUID ContenderGUID { get; set; }

	[Flow(Order.Control.Network)]
	public GameEntityGUID EncounterGUID { get; set; }

	[Flow(Order.Control.Network)]
	public ContenderEncounterOptionChoice ContenderEncounterOptionChoice { get; set; }

	public override StaticString Path => AuthenticationPath;

	public OrderReadyForDeployment(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid, ContenderEncounterOptionChoice contenderEncounterOptionChoice)
	{
		EncounterGUID = encounterGuid;
		ContenderGUID = contenderGuid;
		ContenderEncounterOptionChoice = contenderEncounterOptionChoice;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)EncounterGUID);
		writer.Write((ulong)ContenderGUID);
		// The choice goes on the wire as a 16-bit value and is cast back from Int16 on read, so
		// both ends must use that width.
		writer.Write((short)ContenderEncounterOptionChoice);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		ContenderGUID = (GameEntityGUID)reader.ReadUInt64();
		ContenderEncounterOptionChoice = (ContenderEncounterOptionChoice)reader.ReadInt16();
	}
}
