/*
 * An order asking the server to set the assimilation state of one or more factions for an empire.
 * Each instruction pairs a faction name with an assimilate flag, and AssimilationCost travels with
 * the order. Pack and Unpack must read and write the fields in the same order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderAssimilateFaction : Order
{
	public struct AssimilationInstruction
	{
		public StaticString FactionName;
		public bool AssimilationState;
	}
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderAssimilateFaction";
	[Flow(Order.Control.Server)]
	public float AssimilationCost {
		get;
		set;
	}
	public OrderAssimilateFaction.AssimilationInstruction[] Instructions {
		get;
		set;
	}
	public override StaticString Path {
		get {
			return OrderAssimilateFaction.AuthenticationPath;
		}
	}
	public OrderAssimilateFaction(int empireIndex, StaticString factionName, bool assimilate) : base(empireIndex)
	{
		this.Initialize(new OrderAssimilateFaction.AssimilationInstruction[]
		{
			new OrderAssimilateFaction.AssimilationInstruction
			{
				FactionName = factionName,
				AssimilationState = assimilate
			}
		});
	}
	public OrderAssimilateFaction(int empireIndex, params OrderAssimilateFaction.AssimilationInstruction[] instructions) : base(empireIndex)
	{
		this.Initialize(instructions);
	}
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// Wire layout: the instruction count, then for each instruction the flag followed by the
		// name, and finally the cost.
		writer.Write(this.Instructions.Length);
		for (int i = 0; i < this.Instructions.Length; i++)
		{
			writer.Write(this.Instructions[i].AssimilationState);
			writer.Write(this.Instructions[i].FactionName);
		}
		writer.Write(this.AssimilationCost);
	}
	public override string ToString()
	{
		string result = base.ToString();
		for (int i = 0; i < this.Instructions.Length; i++)
		{
			result += string.Format(",[Faction Name: {0}, Assimilate: {1}]", this.Instructions[i].FactionName, this.Instructions[i].AssimilationState);
		}
		return result;
	}
	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		int instructionCount = reader.ReadInt32();
		// Each instruction takes at least one byte, for its flag, so on a seekable stream a count
		// larger than the remaining bytes cannot be valid and is rejected before the array is
		// allocated.
		if (instructionCount < 0 || (reader.BaseStream.CanSeek && instructionCount > reader.BaseStream.Length - reader.BaseStream.Position))
		{
			throw new InvalidDataException("Invalid assimilation instruction count.");
		}
		this.Instructions = new OrderAssimilateFaction.AssimilationInstruction[instructionCount];
		for (int i = 0; i < this.Instructions.Length; i++)
		{
			this.Instructions[i] = new OrderAssimilateFaction.AssimilationInstruction
			{
				AssimilationState = reader.ReadBoolean(),
				FactionName = reader.ReadString()
			};
		}
		this.AssimilationCost = reader.ReadSingle();
	}
	/// <summary>
	/// A null array becomes an empty one, so Pack and ToString can always read Instructions.Length.
	/// </summary>
	private void Initialize(params OrderAssimilateFaction.AssimilationInstruction[] instructions)
	{
		this.Instructions = instructions;
		if (this.Instructions == null)
		{
			this.Instructions = new OrderAssimilateFaction.AssimilationInstruction[0];
		}
	}
}
