/*
 * Holds a request to move a set of units from one game entity to another for an empire, and
 * converts it to bytes and back. Pack writes the base fields, then source, destination, a unit
 * count and each unit GUID, and Unpack has to read them in exactly that order. The three GUID
 * properties are flagged as cancellable order flow, and Path always returns the fixed
 * authentication path.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class OrderTransferUnits : Order
{
	public OrderTransferUnits(int empireIndex, GameEntityGUID sourceGuid, GameEntityGUID destinationGuid, GameEntityGUID[] transferedUnitGuids) : base(empireIndex)
	{
		this.SourceGuid = sourceGuid;
		this.DestinationGuid = destinationGuid;
		this.TransferedUnitGuids = transferedUnitGuids;
	}
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderTransferUnits";
	[Order.Flow(Order.Control.Cancellable)]
	public GameEntityGUID SourceGuid { get; set; }
	[Order.Flow(Order.Control.Cancellable)]
	public GameEntityGUID DestinationGuid { get; set; }
	public override StaticString Path
	{
		get
		{
			return OrderTransferUnits.AuthenticationPath;
		}
	}
	[Order.Flow(Order.Control.Cancellable)]
	public GameEntityGUID[] TransferedUnitGuids { get; set; }
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.SourceGuid);
		writer.Write(this.DestinationGuid);
		// The count is written ahead of the GUIDs so Unpack knows how many to read, and
		// TransferedUnitGuids must not be null here.
		writer.Write(this.TransferedUnitGuids.Length);
		for (int i = 0; i < this.TransferedUnitGuids.Length; i++)
		{
			writer.Write(this.TransferedUnitGuids[i]);
		}
	}
	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// GUIDs are read back as raw 64-bit values and assigned through GameEntityGUID's
		// conversion from ulong.
		this.SourceGuid = reader.ReadUInt64();
		this.DestinationGuid = reader.ReadUInt64();
		int unitCount = reader.ReadInt32();
		// Each GUID takes 8 bytes, so a seekable stream with 20 bytes left allows at most 2. A
		// negative count is always rejected, and on a stream that cannot seek only the negative
		// check applies.
		if (unitCount < 0 || (reader.BaseStream.CanSeek && unitCount > (reader.BaseStream.Length - reader.BaseStream.Position) / 8L))
		{
			throw new EndOfStreamException("Invalid transfered unit count: " + unitCount);
		}
		this.TransferedUnitGuids = new GameEntityGUID[unitCount];
		for (int i = 0; i < this.TransferedUnitGuids.Length; i++)
		{
			this.TransferedUnitGuids[i] = reader.ReadUInt64();
		}
	}
    public override string ToString()
    {
        // Appends the empire, a comma-joined unit list, the source and the destination to the base
        // text.
        return base.ToString() + string.Format(", empire: {0}, units {1}, from: {2}, to: {3},", EmpireIndex, TransferedUnitGuids.ToString(input => input.ToString(), ",", string.Empty), SourceGuid, DestinationGuid);
    }
}
