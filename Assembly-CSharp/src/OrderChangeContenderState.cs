/*
 * Sets the state of one contender within an encounter. Pack writes the encounter GUID and then the
 * contender GUID, each as a 64-bit integer, and then the state as a 16-bit integer. Unpack reads
 * the same three values in the same order and casts the short back to ContenderState.
 */
using System.IO;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderChangeContenderState : Order
{
	public OrderChangeContenderState(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid, ContenderState contenderState)
	{
		this.EncounterGUID = encounterGuid;
		this.ContenderGUID = contenderGuid;
		this.ContenderState = contenderState;
	}

	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderChangeContenderState");

	[Order.Flow(Order.Control.ConsumeResource)]
	public GameEntityGUID ContenderGUID { get; set; }

	[Order.Flow(Order.Control.ConsumeResource)]
	public GameEntityGUID EncounterGUID { get; set; }

	[Order.Flow(Order.Control.ConsumeResource)]
	public ContenderState ContenderState { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderChangeContenderState.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);

		writer.Write((ulong)this.EncounterGUID);
		writer.Write((ulong)this.ContenderGUID);
		// The state travels as a short, so every ContenderState value sent must fit in 16 bits or
		// the cast cuts it.
		writer.Write((short)this.ContenderState);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);

		this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		this.ContenderGUID = (GameEntityGUID)reader.ReadUInt64();
		this.ContenderState = (ContenderState)reader.ReadInt16();
	}
}
