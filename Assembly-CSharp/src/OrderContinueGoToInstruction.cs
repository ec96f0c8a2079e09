/*
 * Order to resume an army's go-to instruction. It names the army by GUID, carries an optional
 * world path and an estimated arrival time, and has a matching binary Pack/Unpack layout.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderContinueGoToInstruction : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTransportation/OrderContinueGoToInstruction";

	[Order.Flow(Order.Control.Optional)]
	public double EstimatedTimeOfArrival { get; set; }

	[Order.Flow(Order.Control.Locked)]
	public GameEntityGUID GameEntityGUID { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderContinueGoToInstruction.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Optional)]
	public WorldPath WorldPath { get; set; }

	public OrderContinueGoToInstruction(int empireIndex, ArmyGoToInstruction gotoInstruction) : base(empireIndex)
	{
		if (gotoInstruction == null)
		{
			throw new ArgumentNullException("gotoInstruction");
		}
		this.GameEntityGUID = gotoInstruction.ArmyGUID;
		// double.MinValue is the arrival time used when none has been set.
		this.EstimatedTimeOfArrival = double.MinValue;
	}

	public OrderContinueGoToInstruction(int empireIndex, GameEntityGUID armyGUID) : base(empireIndex)
	{
		// A zero GUID is rejected with ArgumentNullException, just as a null instruction is in the
		// other constructor.
		if (armyGUID == GameEntityGUID.Zero)
		{
			throw new ArgumentNullException("armyGUID");
		}
		this.GameEntityGUID = armyGUID;
		this.EstimatedTimeOfArrival = double.MinValue;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.GameEntityGUID);
		// A presence flag precedes the path, and Unpack reads it to decide whether a WorldPath
		// follows. The field order must match Unpack exactly: GUID, flag, path, arrival time.
		writer.Write(this.WorldPath != null);
		if (this.WorldPath != null)
		{
			this.WorldPath.Pack(writer);
		}
		writer.Write(this.EstimatedTimeOfArrival);
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", empire: {0}, guid: {1:X8}, destination: {2}", this.EmpireIndex, this.GameEntityGUID, (this.WorldPath != null) ? (object)this.WorldPath.Destination : "none");
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.GameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
		// When the flag is false, WorldPath keeps whatever value it already had.
		if (reader.ReadBoolean())
		{
			this.WorldPath = new WorldPath();
			this.WorldPath.Unpack(reader);
		}
		this.EstimatedTimeOfArrival = reader.ReadDouble();
	}
}
