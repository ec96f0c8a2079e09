/*
 * Carries an order that applies a batch of term changes to one diplomatic contract, named by its
 * GUID. The constructor requires a contract and a non-empty change array. Pack writes the base
 * order data, then the GUID as a ulong, then the change count, then each change's own packed data.
 * Unpack reads in that same order, creating a new DiplomaticTermChange for each slot before it
 * unpacks.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderChangeDiplomaticContractTermsCollection : Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderChangeDiplomaticContractTermsCollection";

	[Flow(Control.Client)]
	public GameEntityGUID ContractGUID { get; private set; }

	[Flow(Control.Client)]
	public DiplomaticTermChange[] DiplomaticTermChanges { get; private set; }

	public override StaticString Path
	{
		get { return OrderChangeDiplomaticContractTermsCollection.AuthenticationPath; }
	}

	public OrderChangeDiplomaticContractTermsCollection(DiplomaticContract contract, DiplomaticTermChange[] diplomaticTermChanges)
	{
		if (contract == null)
		{
			throw new ArgumentNullException("contract");
		}
		// An empty array is rejected the same way as null, with an ArgumentNullException.
		if (diplomaticTermChanges == null || diplomaticTermChanges.Length == 0)
		{
			throw new ArgumentNullException("diplomaticTermChanges");
		}
		this.ContractGUID = contract.GUID;
		this.DiplomaticTermChanges = diplomaticTermChanges;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		writer.Write((ulong)this.ContractGUID);
		// The count is written as an Int32 ahead of the elements so that Unpack can size its array
		// before reading any change.
		writer.Write(this.DiplomaticTermChanges.Length);
		for (int i = 0; i < this.DiplomaticTermChanges.Length; i++)
		{
			DiplomaticTermChange diplomaticTermChange = this.DiplomaticTermChanges[i];
			diplomaticTermChange.Pack(writer);
		}
	}
	
	public override String ToString()
	{
		return base.ToString() + String.Format(", ContractGUID {0:X8}.", this.ContractGUID);
	}
	
	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		this.ContractGUID = (GameEntityGUID)reader.ReadUInt64();
		int termChangeCount = reader.ReadInt32();
		// Unpack does not enforce the non-empty rule, so a count of 0 gives an empty array, and a
		// negative count makes the array allocation throw an OverflowException.
		this.DiplomaticTermChanges = new DiplomaticTermChange[termChangeCount];
		for (int i = 0; i < this.DiplomaticTermChanges.Length; i++)
		{
			this.DiplomaticTermChanges[i] = new DiplomaticTermChange();
			this.DiplomaticTermChanges[i].Unpack(reader);
		}
	}
}
