/*
 * Holds a request to move units out of a garrison into a new army at a given world position, with
 * a tag and a flag for generating an army leader, and serializes it. The constructor never sets
 * ArmyGuid, which is marked result-retrievable, so it keeps its default until it is assigned
 * later, yet Pack still writes it first. Pack and Unpack mirror each other field by field: army
 * GUID, row, column, garrison, leader flag, unit count, unit GUIDs and tag. A change to the order
 * on one side must be made on the other too, or every later field is misread.
 */
using System.IO;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderTransferGarrisonToNewArmy : Order
{
	public OrderTransferGarrisonToNewArmy(int empireIndex, GameEntityGUID cityGuid, GameEntityGUID[] transferedUnitGuids, WorldPosition armyPosition, StaticString tag, bool generateArmyLeader = false) : base(empireIndex)
	{
		this.GarrisonGuid = cityGuid;
		this.TransferedUnitGUIDs = transferedUnitGuids;
		this.ArmyWorldPosition = armyPosition;
		this.GenerateArmyLeader = generateArmyLeader;
		this.Tag = tag;
	}
	public static StaticString AuthenticationPath = "DepartmentOfIndustry/OrderTransferGarrisonToNewArmy";
	[Order.Flow(Order.Control.Cancellable)]
	public StaticString Tag { get; private set; }
	[Order.Flow(Order.Control.ResultRetrievable)]
	public GameEntityGUID ArmyGuid { get; set; }
	[Order.Flow(Order.Control.Cancellable)]
	public WorldPosition ArmyWorldPosition { get; set; }
	[Order.Flow(Order.Control.Cancellable)]
	public GameEntityGUID GarrisonGuid { get; set; }
	[Order.Flow(Order.Control.Cancellable)]
	public bool GenerateArmyLeader { get; set; }
	public override StaticString Path
	{
		get
		{
			return OrderTransferGarrisonToNewArmy.AuthenticationPath;
		}
	}
	[Order.Flow(Order.Control.Cancellable)]
	public GameEntityGUID[] TransferedUnitGUIDs { get; set; }
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ArmyGuid);
		// Unpack reads row and column as Int16, so the stream stays aligned only if these two are
		// written as 16-bit values.
		writer.Write(this.ArmyWorldPosition.Row);
		writer.Write(this.ArmyWorldPosition.Column);
		writer.Write(this.GarrisonGuid);
		writer.Write(this.GenerateArmyLeader);
		writer.Write(this.TransferedUnitGUIDs.Length);
		for (int i = 0; i < this.TransferedUnitGUIDs.Length; i++)
		{
			writer.Write(this.TransferedUnitGUIDs[i]);
		}
		// The tag comes last, after the variable-length unit list, and Unpack reads it back with
		// ReadString.
		writer.Write(this.Tag);
	}
	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ArmyGuid = reader.ReadUInt64();
		short row = reader.ReadInt16();
		short column = reader.ReadInt16();
		this.ArmyWorldPosition = new WorldPosition(row, column);
		this.GarrisonGuid = reader.ReadUInt64();
		this.GenerateArmyLeader = reader.ReadBoolean();
		int unitCount = reader.ReadInt32();
		// The same bound as the count check in OrderTransferUnits: at 8 bytes per GUID, a count
		// above the remaining bytes divided by 8 is rejected before the array is allocated.
		if (unitCount < 0 || (reader.BaseStream.CanSeek && unitCount > (reader.BaseStream.Length - reader.BaseStream.Position) / 8L))
		{
			throw new EndOfStreamException("Invalid transfered unit count: " + unitCount);
		}
		this.TransferedUnitGUIDs = new GameEntityGUID[unitCount];
		for (int i = 0; i < this.TransferedUnitGUIDs.Length; i++)
		{
			this.TransferedUnitGUIDs[i] = reader.ReadUInt64();
		}
		this.Tag = reader.ReadString();
	}
    public override string ToString()
    {
        // The garrison is reported as "from" and ArmyGuid as "to", so "to" shows the default value
        // until a result has been assigned.
        return base.ToString() + string.Format(", empire: {0}, units {1}, from: {2}, to: {3} at {4}, tag: {5}, generate leader: {6}", new object[]
        {
            EmpireIndex,
            TransferedUnitGUIDs.ToList<GameEntityGUID>().ToString((GameEntityGUID input) => input.ToString(), ",", string.Empty),
            GarrisonGuid,
            ArmyGuid,
            ArmyWorldPosition,
            Tag,
            GenerateArmyLeader
        });
    }
}
