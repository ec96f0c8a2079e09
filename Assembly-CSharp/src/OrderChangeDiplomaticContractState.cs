/*
 * A game-server order asking that a diplomatic contract move to a new state. It identifies the
 * contract by GUID and carries point costs for the proposing and receiving empires. Pack and
 * Unpack serialize these fields after the base order data, in the same order.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;


public class OrderChangeDiplomaticContractState : Cyrotor.Unity.Game.Orders.Order
{
	/// <summary>
	/// Returned by Path as the order's routing path.
	/// </summary>
	public static StaticString AuthenticationPath = "GameServer/OrderChangeDiplomaticContractState";

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.Permanent)]
	public GameEntityGUID ContractGUID
	{
		get;
		private set;
	}

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.Volatile)]
	public DiplomaticContractState DiplomaticContractNewState
	{
		get;
		set;
	}

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameServer)]
	public float EmpireWhichProposesEmpirePointCost
	{
		get;
		set;
	}

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameServer)]
	public float EmpireWhichReceivesEmpirePointCost
	{
		get;
		set;
	}

	public override StaticString Path
	{
		get
		{
			return AuthenticationPath;
		}
	}

	public OrderChangeDiplomaticContractState(DiplomaticContract contract, DiplomaticContractState newState)
	{
		if (contract == null)
		{
			throw new ArgumentNullException("contract");
		}
		this.ContractGUID = contract.GUID;
		this.DiplomaticContractNewState = newState;
	}

	/// <summary>
	/// After the base data, the layout is an 8-byte GUID, one byte for the state and two 4-byte
	/// floats: 17 bytes.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		writer.Write((ulong)this.ContractGUID);
		// The state travels as a single byte, so only state values from 0 to 255 round-trip
		// intact.
		writer.Write((byte)this.DiplomaticContractNewState);
		writer.Write(this.EmpireWhichProposesEmpirePointCost);
		writer.Write(this.EmpireWhichReceivesEmpirePointCost);
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", ContractGUID {0:X8} DiplomaticContractNewState: {1} Empire which proposes empire point cost: {2} Empire which receives empire point cost: {3}.", new object[]
		{
			this.ContractGUID, 
			this.DiplomaticContractNewState, 
			this.EmpireWhichProposesEmpirePointCost, 
			this.EmpireWhichReceivesEmpirePointCost
		});
	}

	/// <summary>
	/// Reads the fields in Pack's order. Changing one without the other misaligns every field after
	/// the change.
	/// </summary>
	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		this.ContractGUID = reader.ReadUInt64();
		this.DiplomaticContractNewState = (DiplomaticContractState)reader.ReadByte();
		this.EmpireWhichProposesEmpirePointCost = reader.ReadSingle();
		this.EmpireWhichReceivesEmpirePointCost = reader.ReadSingle();
	}
}
