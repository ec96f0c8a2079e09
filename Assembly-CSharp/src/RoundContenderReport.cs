/*
 * Records one contender's battle round: contender-level instructions in one list and per-unit
 * reports in another. Unit instructions go to the report whose UnitGUID matches, and that report
 * is created on first use, so the reporting methods keep one report per unit. Pack writes
 * everything to a binary stream and Unpack reads the same sequence back, so the two must change
 * together.
 */
using Cyrotor.Unity.Framework;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

public class RoundContenderReport
{
	private readonly List<IContenderReportInstruction> instructions = new List<IContenderReportInstruction>();

	private List<RoundUnitReport> roundUnitReports = new List<RoundUnitReport>();

	public GameEntityGUID ContenderGUID
	{
		get;
		private set;
	}

	/// <summary>
	/// Read-only wrapper over the live list: callers see later additions but cannot add or remove
	/// entries.
	/// </summary>
	public ReadOnlyCollection<IContenderReportInstruction> Instructions
	{
		get
		{
			return this.instructions.AsReadOnly();
		}
	}

	public ReadOnlyCollection<RoundUnitReport> RoundUnitReports
	{
		get
		{
			return this.roundUnitReports.AsReadOnly();
		}
	}

	public RoundContenderReport(GameEntityGUID contenderGUID)
	{
		this.ContenderGUID = contenderGUID;
	}

	/// <summary>
	/// Linear search by UnitGUID; when a report already exists nothing changes, including its
	/// stored round rank.
	/// </summary>
	public void AddUnitReport(BattleSimulationUnit unit)
	{
		RoundUnitReport roundUnitReport = this.roundUnitReports.Find((RoundUnitReport report) => report.UnitGUID == unit.UnitGUID);
		if (roundUnitReport == null)
		{
			roundUnitReport = new RoundUnitReport(unit.UnitGUID, unit.UnitRoundRank);
			this.roundUnitReports.Add(roundUnitReport);
		}
	}

	/// <summary>
	/// Layout: contender GUID as ulong, unit report count and the reports, instruction count, then
	/// for each instruction its full type name followed by its payload.
	/// </summary>
	public void Pack(BinaryWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		writer.Write((ulong)this.ContenderGUID);
		writer.Write(this.roundUnitReports.Count);
		for (int i = 0; i < this.roundUnitReports.Count; i++)
		{
			this.roundUnitReports[i].Pack(writer);
		}
		writer.Write(this.instructions.Count);
		for (int j = 0; j < this.instructions.Count; j++)
		{
			writer.Write(this.instructions[j].GetType().FullName);
			this.instructions[j].Pack(writer);
		}
	}

	/// <summary>
	/// The report is keyed by the instruction's UnitGUID, and unit only supplies the round rank
	/// when a new report is created. Throws when that GUID is invalid; postRound is forwarded to
	/// the unit report.
	/// </summary>
	public void ReportInstruction(IUnitReportInstruction reportInstruction, BattleSimulationUnit unit, bool postRound = false)
	{
		if (!reportInstruction.UnitGUID.IsValid)
		{
			throw new Exception("Invalid instruction.");
		}
		RoundUnitReport roundUnitReport = this.roundUnitReports.Find((RoundUnitReport report) => report.UnitGUID == reportInstruction.UnitGUID);
		if (roundUnitReport == null)
		{
			roundUnitReport = new RoundUnitReport(reportInstruction.UnitGUID, unit.UnitRoundRank);
			this.roundUnitReports.Add(roundUnitReport);
		}
		roundUnitReport.ReportInstruction(reportInstruction, postRound);
	}

	/// <summary>
	/// Same routing as the overload above, forwarding a unit state instead of postRound.
	/// </summary>
	public void ReportInstruction(IUnitReportInstruction reportInstruction, BattleSimulationUnit unit, IBattleUnitState state)
	{
		if (!reportInstruction.UnitGUID.IsValid)
		{
			throw new Exception("Invalid instruction.");
		}
		RoundUnitReport roundUnitReport = this.roundUnitReports.Find((RoundUnitReport report) => report.UnitGUID == reportInstruction.UnitGUID);
		if (roundUnitReport == null)
		{
			roundUnitReport = new RoundUnitReport(reportInstruction.UnitGUID, unit.UnitRoundRank);
			this.roundUnitReports.Add(roundUnitReport);
		}
		roundUnitReport.ReportInstruction(reportInstruction, state);
	}

	/// <summary>
	/// Only the validity of the contender GUID is checked, not whether it equals ContenderGUID.
	/// </summary>
	public void ReportInstruction(IContenderReportInstruction reportInstruction)
	{
		if (!reportInstruction.ContenderGUID.IsValid)
		{
			throw new Exception("Invalid instruction.");
		}
		this.instructions.Add(reportInstruction);
	}

	public override string ToString()
	{
		string description = string.Format("    ContenderReport {0}\n", this.ContenderGUID);
		foreach (IContenderReportInstruction instruction in this.instructions)
		{
			description += string.Format("        {0}\n", instruction);
		}
		using (List<RoundUnitReport>.Enumerator enumerator = this.roundUnitReports.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				RoundUnitReport unitReport = enumerator.Current;
				description += unitReport;
			}
		}
		return description;
	}

	/// <summary>
	/// Overwrites ContenderGUID but appends to the existing lists without clearing them.
	/// </summary>
	public void Unpack(BinaryReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		this.ContenderGUID = (GameEntityGUID)reader.ReadUInt64();
		int unitReportCount = reader.ReadInt32();
		for (int i = 0; i < unitReportCount; i++)
		{
			RoundUnitReport roundUnitReport = new RoundUnitReport(GameEntityGUID.Zero, -1);
			roundUnitReport.Unpack(reader);
			this.roundUnitReports.Add(roundUnitReport);
		}
		int instructionCount = reader.ReadInt32();
		for (int j = 0; j < instructionCount; j++)
		{
			string typeName = reader.ReadString();
			IContenderReportInstruction contenderReportInstruction = null;
			try
			{
				// A FullName without an assembly qualifier resolves only in the calling assembly
				// or mscorlib; otherwise this is null and throws.
				Type type = Type.GetType(typeName);
				if (type == null)
				{
					throw new Exception("Can't get instruction type " + typeName);
				}
				// No constructor or field initializer runs, so the instruction's Unpack must set
				// all its state; a type that does not implement the interface yields null and
				// throws.
				contenderReportInstruction = (FormatterServices.GetUninitializedObject(type) as IContenderReportInstruction);
				if (contenderReportInstruction == null)
				{
					throw new Exception("Can't create instance of type " + typeName);
				}
				contenderReportInstruction.Unpack(reader);
				this.instructions.Add(contenderReportInstruction);
			}
			catch (Exception)
			{
				throw;
			}
		}
	}
}
