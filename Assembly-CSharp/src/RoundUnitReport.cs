/*
 * Collects everything reported about one unit during one battle round and serializes it to a
 * binary stream. Each instruction goes into one of three places: the main list, the post-round
 * list, or a RoundUnitStateReport found or created by the state's ID. A property-change
 * instruction whose name is already in the main list updates that entry instead of adding a new
 * one. Pack and Unpack use the same field order. Each polymorphic instruction is preceded by its
 * type's full name so that Unpack can recreate it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

public class RoundUnitReport
{
    /// <summary>
    /// Main instruction list, in report order. Pack writes it first, and ToString prints it before
    /// the state reports.
    /// </summary>
    private readonly List<IUnitReportInstruction> instructions = new List<IUnitReportInstruction>();

    /// <summary>
    /// Instructions reported with postRound set. They are printed under their own heading and
    /// packed last.
    /// </summary>
    private readonly List<IUnitReportInstruction> postRoundInstructions = new List<IUnitReportInstruction>();

    /// <summary>
    /// One report per distinct state ID, in the order each ID was first reported.
    /// </summary>
    private List<RoundUnitStateReport> roundUnitStateReports = new List<RoundUnitStateReport>();

    public GameEntityGUID UnitGUID { get; private set; }

    public int UnitRoundRank { get; private set; }

    /// <summary>
    /// AsReadOnly wraps the live list, so later reports show through the wrapper, but callers
    /// cannot add or remove entries.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyCollection<IUnitReportInstruction> Instructions
    {
        get
        {
            return this.instructions.AsReadOnly();
        }
    }

    public System.Collections.ObjectModel.ReadOnlyCollection<IUnitReportInstruction> PostRoundInstructions
    {
        get
        {
            return this.postRoundInstructions.AsReadOnly();
        }
    }

    public System.Collections.ObjectModel.ReadOnlyCollection<RoundUnitStateReport> RoundUnitStateReports
    {
        get
        {
            return this.roundUnitStateReports.AsReadOnly();
        }
    }

    public RoundUnitReport(GameEntityGUID unitGUID, int unitRank)
    {
        this.UnitGUID = unitGUID;
        this.UnitRoundRank = unitRank;
    }

    /// <summary>
    /// Routes an instruction to the report for the given state, using a linear search by StateID.
    /// The first time an ID is seen, a report is created with the state's sync-with ID and
    /// main-state flag. Example: instructions for states 3, 5, 3 give two state reports, and the
    /// one for 3 receives two instructions.
    /// </summary>
    public void ReportInstruction(IUnitReportInstruction reportInstruction, IBattleUnitState state)
    {
        RoundUnitStateReport roundUnitStateReport = this.roundUnitStateReports.Find((RoundUnitStateReport report) => report.StateID == state.StateID);
        if (roundUnitStateReport == null)
        {
            roundUnitStateReport = new RoundUnitStateReport(state.StateID, state.StateIDToSyncWith, state.IsMainState);
            this.roundUnitStateReports.Add(roundUnitStateReport);
        }
        roundUnitStateReport.ReportInstruction(reportInstruction);
    }

    /// <summary>
    /// Adds an instruction to the main list or the post-round list. A
    /// SimulationPropertyChangeInstruction whose PropertyName matches one already in the main list
    /// only overwrites that entry's Value and returns, even when postRound is true. Example:
    /// reporting Health=10 and then Health=7 leaves one Health entry, at its first position, with
    /// Value 7.
    /// </summary>
    public void ReportInstruction(IUnitReportInstruction reportInstruction, bool postRound = false)
    {
        if (reportInstruction is SimulationPropertyChangeInstruction)
        {
            SimulationPropertyChangeInstruction simulationPropertyChangeInstruction = reportInstruction as SimulationPropertyChangeInstruction;
            for (int i = 0; i < this.instructions.Count; i++)
            {
                if (this.instructions[i] is SimulationPropertyChangeInstruction)
                {
                    SimulationPropertyChangeInstruction existingInstruction = this.instructions[i] as SimulationPropertyChangeInstruction;
                    if (simulationPropertyChangeInstruction.PropertyName == existingInstruction.PropertyName)
                    {
                        existingInstruction.Value = simulationPropertyChangeInstruction.Value;
                        return;
                    }
                }
            }
        }
        if (postRound)
        {
            this.postRoundInstructions.Add(reportInstruction);
            return;
        }
        this.instructions.Add(reportInstruction);
    }

    /// <summary>
    /// Builds an indented multi-line dump: a header with the GUID and rank, the main instructions,
    /// each state report's own text, and then the post-round section only when that list is
    /// non-empty.
    /// </summary>
    public override string ToString()
    {
        string description = string.Format("        RoundUnitReport {0} > {1}\n", this.UnitGUID, this.UnitRoundRank);
        foreach (IUnitReportInstruction instruction in this.instructions)
        {
            description += string.Format("            {0}\n", instruction);
        }
        foreach (RoundUnitStateReport stateReport in this.roundUnitStateReports)
        {
            description += stateReport;
        }
        if (this.postRoundInstructions.Count > 0)
        {
            description += "            Post round instructions:\n";
            foreach (IUnitReportInstruction postRoundInstruction in this.postRoundInstructions)
            {
                description += string.Format("                {0}\n", postRoundInstruction);
            }
        }
        return description;
    }

    /// <summary>
    /// Layout: the GUID as a 64-bit value and then the rank. Next come the main-list count and, for
    /// each item, its type's full name followed by its payload. State reports follow as a count
    /// plus payloads, with no type names because their type is fixed. Post-round instructions come
    /// last, laid out like the main list.
    /// </summary>
    public void Pack(BinaryWriter writer)
    {
        if (writer == null)
        {
            throw new ArgumentNullException("writer");
        }
        writer.Write((ulong)UnitGUID);
        writer.Write(UnitRoundRank);
        writer.Write(this.instructions.Count);
        for (int i = 0; i < this.instructions.Count; i++)
        {
            writer.Write(this.instructions[i].GetType().FullName);
            this.instructions[i].Pack(writer);
        }
        writer.Write(this.roundUnitStateReports.Count);
        for (int i = 0; i < this.roundUnitStateReports.Count; i++)
        {
            this.roundUnitStateReports[i].Pack(writer);
        }
        writer.Write(this.postRoundInstructions.Count);
        for (int i = 0; i < this.postRoundInstructions.Count; i++)
        {
            writer.Write(this.postRoundInstructions[i].GetType().FullName);
            this.postRoundInstructions[i].Pack(writer);
        }
    }

    /// <summary>
    /// Reads the layout Pack writes, in the same order. Entries are appended to the current lists,
    /// so any entries the report already holds stay ahead of the read ones. A failure throws and
    /// leaves the report holding whatever was read before it.
    /// </summary>
    public void Unpack(BinaryReader reader)
    {
        if (reader == null)
        {
            throw new ArgumentNullException("reader");
        }
        UnitGUID = (GameEntityGUID)reader.ReadUInt64();
        UnitRoundRank = reader.ReadInt32();
        int count = reader.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            string typeName = reader.ReadString();
            IUnitReportInstruction unitReportInstruction = null;
            try
            {
                // FullName carries no assembly name, so Type.GetType resolves it only in the
                // calling assembly or mscorlib. Otherwise it returns null and reading stops with
                // an exception.
                Type type = Type.GetType(typeName);
                if (type == null)
                {
                    throw new Exception("Can't get instruction type " + typeName);
                }
                // GetUninitializedObject skips constructors, so fields keep default values until
                // the instruction's Unpack fills them. A type that does not implement
                // IUnitReportInstruction gives null through the as cast.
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
        count = reader.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            // Built with IDs -1 and flag false, then handed to its own Unpack to read the packed
            // state report.
            RoundUnitStateReport stateReport = new RoundUnitStateReport(-1, -1, false);
            stateReport.Unpack(reader);
            this.roundUnitStateReports.Add(stateReport);
        }
        count = reader.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            string typeName = reader.ReadString();
            IUnitReportInstruction unitReportInstruction = null;
            try
            {
                // Same reflective recreation as the main list, but results go to the post-round
                // list.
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
                this.postRoundInstructions.Add(unitReportInstruction);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
