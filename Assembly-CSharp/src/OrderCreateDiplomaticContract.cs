/*
 * Carries an order to create a diplomatic contract between two empires, naming each empire by its
 * Index. The client fills in the initiator and receiver indices, while ContractGUID is marked as
 * server-controlled and starts at GameEntityGUID.Zero. Pack writes the base order data and then
 * three fields in order: the initiator index, the receiver index, and the GUID as a ulong. Unpack
 * reads them back in exactly that order.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderCreateDiplomaticContract : Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderCreateDiplomaticContract";

	[Flow(Control.Client)]
	public int EmpireWhichInitiatedIndex
	{
		get;
		private set;
	}

	[Flow(Control.Client)]
	public int EmpireWhichReceivesIndex
	{
		get;
		set;
	}

	[Flow(Control.Server)]
	public GameEntityGUID ContractGUID
	{
		get;
		set;
	}

	public override StaticString Path
	{
		get { return OrderCreateDiplomaticContract.AuthenticationPath; }
	}

	public OrderCreateDiplomaticContract(Empire empireWhichInitiated, Empire empireWhichReceives)
	{
		if (empireWhichInitiated == null)
		{
			throw new ArgumentNullException("empireWhichInitiated");
		}
		if (empireWhichReceives == null)
		{
			throw new ArgumentNullException("empireWhichReceives");
		}
		this.EmpireWhichInitiatedIndex = empireWhichInitiated.Index;
		this.EmpireWhichReceivesIndex = empireWhichReceives.Index;
		// The constructor assigns no real contract GUID; Zero is the value that gets packed until
		// something sets ContractGUID.
		this.ContractGUID = GameEntityGUID.Zero;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		writer.Write(this.EmpireWhichInitiatedIndex);
		writer.Write(this.EmpireWhichReceivesIndex);
		// The GUID travels as a raw ulong, matching the ReadUInt64 cast back in Unpack.
		writer.Write((ulong)this.ContractGUID);
	}
	
	public override String ToString()
	{
		return base.ToString() + String.Format(", EmpireWhichInitiatedIndex : {0}, EmpireWhichReceivesIndex : {1}, ContractGUID {2:X8}.", this.EmpireWhichInitiatedIndex, this.EmpireWhichReceivesIndex, this.ContractGUID);
	}
	
	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		// These reads must follow the same order as the writes in Pack: initiator, receiver, then
		// GUID.
		this.EmpireWhichInitiatedIndex = reader.ReadInt32();
		this.EmpireWhichReceivesIndex = reader.ReadInt32();
		this.ContractGUID = (GameEntityGUID)reader.ReadUInt64();
	}
}
