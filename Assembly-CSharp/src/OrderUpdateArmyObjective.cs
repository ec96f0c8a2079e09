/*
 * Turns a change to one army's quest objective into an order that can be sent as bytes. Pack
 * writes the army GUID and then the objective's own serialized form, and Unpack reads them back in
 * that same order into a new objective.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

public class OrderUpdateArmyObjective : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderUpdateObjective";

	public OrderUpdateArmyObjective(int empireIndex, GameEntityGUID armyGUID, QuestArmyObjective objective) : base(empireIndex)
	{
		this.ArmyGUID = armyGUID;
		this.Objective = objective;
	}

	/// <summary>
	/// This returns this class's own AuthenticationPath.
	/// </summary>
	public override StaticString Path
	{
		get
		{
			return OrderUpdateArmyObjective.AuthenticationPath;
		}
	}

	public GameEntityGUID ArmyGUID
	{
		get;
		set;
	}

	public QuestArmyObjective Objective
	{
		get;
		set;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ArmyGUID);
		// A null Objective throws here; Unpack always builds a new one before deserializing into
		// it.
		this.Objective.Serialize(writer);
	}

	public override string ToString()
	{
		// ToString reads Objective, so it throws while Objective is null, as it also does in Pack.
		return base.ToString() + string.Format(", empire: {0}, guid: {1:X8}, objective: {2}", this.EmpireIndex, this.ArmyGUID, this.Objective.ToString());
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// The GUID is read as a ulong straight after the base fields, matching where Pack wrote
		// it.
		this.ArmyGUID = reader.ReadUInt64();
		this.Objective = new QuestArmyObjective();
		this.Objective.Deserialize(reader);
	}
}
