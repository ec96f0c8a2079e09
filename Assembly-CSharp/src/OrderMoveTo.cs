/*
 * Order describing one army move from a start world position to an end world position, built from
 * army move-to or go-to instructions. It carries optional intermediate positions, a cost, an
 * arrival time and siege and defence flags. Pack and Unpack share a fixed layout: GUID, cost, six
 * flags, start and end coordinates, a counted list of intermediate coordinates, then the arrival
 * time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderMoveTo : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTransportation/OrderMoveTo";

	public bool BreakSiege { get; set; }

	public bool Canceled { get; set; }

	public float MovementCost { get; set; }

	public double EstimatedTimeOfArrival { get; set; }

	public WorldPosition From { get; set; }

	/// <summary>
	/// The setter is private, so apart from the constructors only Unpack assigns this value.
	/// </summary>
	public GameEntityGUID GameEntityGUID { get; private set; }

	public WorldPosition[] IntermediatesPositions { get; set; }

	public bool IsBesiegingCity { get; set; }

	public bool IsDefendingCity { get; set; }

	public WorldPosition To { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderMoveTo.AuthenticationPath;
		}
	}

	public bool WasBesiegingCity { get; set; }

	public bool WasDefendingCity { get; set; }

	/// <summary>
	/// Leaves every property at its default, including a default GameEntityGUID and null
	/// IntermediatesPositions.
	/// </summary>
	public OrderMoveTo(int empireIndex) : base(empireIndex)
	{
	}

	public OrderMoveTo(int empireIndex, Army army, ArmyMoveToInstruction armyMoveToInstruction) : base(empireIndex)
	{
		if (army == null)
		{
			throw new ArgumentNullException("army");
		}
		if (armyMoveToInstruction == null)
		{
			throw new ArgumentNullException("armyMoveToInstruction");
		}
		// Intermediate positions are not taken from this instruction, so they stay null.
		this.GameEntityGUID = army.GUID;
		this.From = armyMoveToInstruction.From;
		this.To = armyMoveToInstruction.To;
		this.EstimatedTimeOfArrival = armyMoveToInstruction.EstimatedTimeOfArrival;
	}

	public OrderMoveTo(int empireIndex, ArmyGoToInstruction armyGoToInstruction) : base(empireIndex)
	{
		if (armyGoToInstruction == null)
		{
			throw new ArgumentNullException("armyGoToInstruction");
		}
		// The go-to instruction must wrap a move-to instruction, which supplies From, To, the
		// arrival time and the intermediate positions.
		if (armyGoToInstruction.ArmyMoveToInstruction == null)
		{
			throw new ArgumentException("The move to instruction is null.");
		}
		this.GameEntityGUID = armyGoToInstruction.ArmyGUID;
		this.From = armyGoToInstruction.ArmyMoveToInstruction.From;
		this.To = armyGoToInstruction.ArmyMoveToInstruction.To;
		this.EstimatedTimeOfArrival = armyGoToInstruction.ArmyMoveToInstruction.EstimatedTimeOfArrival;
		this.IntermediatesPositions = armyGoToInstruction.ArmyMoveToInstruction.IntermediatesPositions;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.GameEntityGUID);
		writer.Write(this.MovementCost);
		// The six flags must stay in this order, because Unpack reads them back by position.
		writer.Write(this.BreakSiege);
		writer.Write(this.Canceled);
		writer.Write(this.WasBesiegingCity);
		writer.Write(this.IsBesiegingCity);
		writer.Write(this.WasDefendingCity);
		writer.Write(this.IsDefendingCity);
		writer.Write(this.From.Row);
		writer.Write(this.From.Column);
		writer.Write(this.To.Row);
		writer.Write(this.To.Column);
		// A null array is written as a count of 0, the same as an empty one. Example: two
		// intermediate positions add a 4-byte count plus, as Unpack reads them, 2 bytes per
		// coordinate, for 12 bytes in all.
		if (this.IntermediatesPositions != null)
		{
			writer.Write(this.IntermediatesPositions.Length);
			for (int i = 0; i < this.IntermediatesPositions.Length; i++)
			{
				writer.Write(this.IntermediatesPositions[i].Row);
				writer.Write(this.IntermediatesPositions[i].Column);
			}
		}
		else
		{
			writer.Write(0);
		}
		writer.Write(this.EstimatedTimeOfArrival);
	}

	public override string ToString()
	{
		// Every intermediate position is followed by a comma, the last one included, giving "a,b,"
		// for two positions.
		string intermediatePositionsText = string.Empty;
		if (this.IntermediatesPositions != null)
		{
			for (int i = 0; i < this.IntermediatesPositions.Length; i++)
			{
				intermediatePositionsText = string.Concat(new object[]
				{
					intermediatePositionsText,
					this.IntermediatesPositions[i],
					","
				});
			}
		}
		return base.ToString() + string.Format(", empire: {0}, guid: {1:X8}, from: {2}, to: {3}, until: {4} cost: {5} intermediate positions: {6}", new object[]
		{
			this.EmpireIndex,
			this.GameEntityGUID,
			this.From,
			this.To,
			this.EstimatedTimeOfArrival,
			this.MovementCost,
			intermediatePositionsText
		});
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.GameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
		this.MovementCost = reader.ReadSingle();
		this.BreakSiege = reader.ReadBoolean();
		this.Canceled = reader.ReadBoolean();
		this.WasBesiegingCity = reader.ReadBoolean();
		this.IsBesiegingCity = reader.ReadBoolean();
		this.WasDefendingCity = reader.ReadBoolean();
		this.IsDefendingCity = reader.ReadBoolean();
		// Each coordinate is read as an Int16, row before column, in the order Pack writes them.
		short row = reader.ReadInt16();
		short col = reader.ReadInt16();
		this.From = new WorldPosition(row, col);
		row = reader.ReadInt16();
		col = reader.ReadInt16();
		this.To = new WorldPosition(row, col);
		int positionCount = reader.ReadInt32();
		// A count of zero or less reads no positions and leaves IntermediatesPositions as it was,
		// which is null on an order built with the one-argument constructor.
		if (positionCount > 0)
		{
			List<WorldPosition> positions = new List<WorldPosition>();
			for (int i = 0; i < positionCount; i++)
			{
				row = reader.ReadInt16();
				col = reader.ReadInt16();
				positions.Add(new WorldPosition(row, col));
			}
			this.IntermediatesPositions = positions.ToArray();
		}
		// The arrival time comes last, after the variable-length list.
		this.EstimatedTimeOfArrival = reader.ReadDouble();
	}
}
