/*
 * An order by which a contender tells the game server it is ready for the encounter's next round.
 * It carries the encounter GUID and the contender GUID, written as two 64-bit values after the
 * base order data.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;


public class OrderReadyForNextRound : Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderReadyForNextRound";

	[Flow(Control.Permanent)]
	public GameEntityGUID ContenderGUID { get; set; }

	[Flow(Control.Permanent)]
	public GameEntityGUID EncounterGUID { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderReadyForNextRound.AuthenticationPath;
		}
	}

	public OrderReadyForNextRound(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid)
	{
		this.EncounterGUID = encounterGuid;
		this.ContenderGUID = contenderGuid;
	}

	/// <summary>
	/// Writes the encounter GUID before the contender GUID. Unpack reads them in the same order, so
	/// the two methods must change together.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.EncounterGUID);
		writer.Write((ulong)this.ContenderGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = reader.ReadUInt64();
		this.ContenderGUID = reader.ReadUInt64();
	}
}
