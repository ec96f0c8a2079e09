/*
 * Holds the instructions reported for one unit state, identified by a state ID and the ID of the
 * state it synchronizes with, plus a main-state flag. Reporting a death instruction marks the
 * state as waiting for death. Pack and Unpack mirror each other, storing each instruction as its
 * full type name followed by its own payload.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

public class RoundUnitStateReport
{
	private readonly List<IUnitReportInstruction> instructions = new List<IUnitReportInstruction>();

	public int StateID { get; private set; }

	public int StateIDToSyncWith { get; private set; }

	public bool IsMainState { get; private set; }

	/// <summary>
	/// Set only by reporting a UnitActionDeathInstruction or by Unpack; nothing here clears it.
	/// </summary>
	public bool WaitingForDeath { get; private set; }

	public ReadOnlyCollection<IUnitReportInstruction> Instructions
	{
		get
		{
			return this.instructions.AsReadOnly();
		}
	}

	public RoundUnitStateReport(int stateID, int stateIDToSyncWith, bool isMainAction)
	{
		this.StateID = stateID;
		this.StateIDToSyncWith = stateIDToSyncWith;
		this.IsMainState = isMainAction;
	}

	public void ReportInstruction(IUnitReportInstruction reportInstruction)
	{
		this.instructions.Add(reportInstruction);
		if (reportInstruction is UnitActionDeathInstruction)
		{
			this.WaitingForDeath = true;
		}
	}

	public override string ToString()
	{
		string description = string.Format("            RoundUnitStateReport: ID #{0} synchronized with ID #{1} Main={2}\n", this.StateID, this.StateIDToSyncWith, this.IsMainState);
		foreach (IUnitReportInstruction instruction in this.instructions)
		{
			description += string.Format("{0}\n", instruction);
		}
		return description;
	}

	/// <summary>
	/// Order: StateID, StateIDToSyncWith, WaitingForDeath, IsMainState, instruction count,
	/// instructions; WaitingForDeath comes before IsMainState, and Unpack reads the same order.
	/// </summary>
	public void Pack(BinaryWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		writer.Write(this.StateID);
		writer.Write(this.StateIDToSyncWith);
		writer.Write(this.WaitingForDeath);
		writer.Write(this.IsMainState);
		writer.Write(this.instructions.Count);
		for (int i = 0; i < this.instructions.Count; i++)
		{
			writer.Write(this.instructions[i].GetType().FullName);
			this.instructions[i].Pack(writer);
		}
	}

	/// <summary>
	/// Overwrites the four scalar properties but appends to the current instruction list without
	/// clearing it.
	/// </summary>
	public void Unpack(BinaryReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		this.StateID = reader.ReadInt32();
		this.StateIDToSyncWith = reader.ReadInt32();
		this.WaitingForDeath = reader.ReadBoolean();
		this.IsMainState = reader.ReadBoolean();
		int instructionCount = reader.ReadInt32();
		for (int i = 0; i < instructionCount; i++)
		{
			string typeName = reader.ReadString();
			IUnitReportInstruction unitReportInstruction = null;
			try
			{
				// A name without an assembly qualifier resolves only in the calling assembly or
				// mscorlib. The object is created without running any constructor, and an
				// unresolved or non-instruction type throws.
				Type type = Type.GetType(typeName);
				if (type == null)
				{
					throw new Exception("Can't get instruction type " + typeName);
				}
				unitReportInstruction = (FormatterServices.GetUninitializedObject(type) as IUnitReportInstruction);
				if (unitReportInstruction == null)
				{
					throw new Exception("Can't create instance of type " + typeName);
				}
				unitReportInstruction.Unpack(reader);
				this.instructions.Add(unitReportInstruction);
			}
			catch (Exception)
			{
				throw;
			}
		}
	}
}
