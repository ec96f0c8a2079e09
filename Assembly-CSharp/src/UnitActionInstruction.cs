/*
 * Abstract base for per-unit battle action records: attack, defend, move, wait, death and target
 * death. Each record holds two ordered lists of UnitActionInstructions, one for the action itself
 * and one for what follows it. Each entry ties an optional BattleAction and a critical flag to an
 * array of nested unit report instructions. Derived classes call the base Pack and Unpack first
 * and then handle their own fields, so the base layout leads every record. Nested instructions are
 * stored with their type's full name and recreated by reflection on read.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

public abstract class UnitActionInstruction : IReportInstruction, IUnitReportInstruction
{
    /// <summary>
    /// Pack writes the type as a single byte and Unpack casts it back from that byte, so reordering
    /// these members changes the meaning of stored data.
    /// </summary>
    public enum UnitActionType
    {
        Attack,
        Defend,
        Move,
        Wait,
        Death,
        TargetDeath
    }

    /// <summary>
    /// This is a value type, so Unpack changes only the variable it is called on. Callers must
    /// unpack into a local first and only then add it to a list, which stores a copy.
    /// </summary>
    public struct UnitActionInstructions
    {
        public BattleAction BattleAction { get; private set; }

        public bool Critical { get; private set; }

        public IUnitReportInstruction[] ReportInstructions
        {
            get;
            set;
        }

        /// <summary>
        /// ReportInstructions starts null. It must be assigned before Pack or
        /// InstructionsListToString, both of which read its Length.
        /// </summary>
        public UnitActionInstructions(BattleAction battleAction, bool critical = false)
        {
            this.BattleAction = battleAction;
            this.ReportInstructions = null;
            this.Critical = critical;
        }

        /// <summary>
        /// Layout: a presence flag, the action name only when an action is present, the critical
        /// flag, the instruction count, then each instruction's type full name followed by its own
        /// payload.
        /// </summary>
        public void Pack(BinaryWriter writer)
        {
            writer.Write(this.BattleAction != null);
            if (this.BattleAction != null)
            {
                writer.Write((string)this.BattleAction.Name);
            }
            writer.Write(this.Critical);
            writer.Write(this.ReportInstructions.Length);
            for (int i = 0; i < this.ReportInstructions.Length; i++)
            {
                writer.Write(this.ReportInstructions[i].GetType().FullName);
                this.ReportInstructions[i].Pack(writer);
            }
        }

        public void Unpack(BinaryReader reader)
        {
            bool hasBattleAction = reader.ReadBoolean();
            if (hasBattleAction)
            {
                // The action is restored by looking up its name in the BattleAction database, not
                // from packed data, so the result depends on that database's contents at read
                // time.
                StaticString name = new StaticString(reader.ReadString());
                IDatabase<BattleAction> database = Databases.GetDatabase<BattleAction>(false);
                if (database == null)
                {
                    throw new Exception("Can't find the BattleAction database");
                }
                BattleAction battleAction;
                database.TryGetValue(name, out battleAction);
                this.BattleAction = battleAction;
            }
            else
            {
                this.BattleAction = null;
            }
            this.Critical = reader.ReadBoolean();

            // A negative count throws before any nested instruction is read.
            int reportInstructionCount = reader.ReadInt32();
            if (reportInstructionCount < 0)
            {
                throw new Exception("Invalid report instruction count " + reportInstructionCount);
            }
            List<IUnitReportInstruction> reportInstructions = new List<IUnitReportInstruction>();
            for (int i = 0; i < reportInstructionCount; i++)
            {
                string typeName = reader.ReadString();
                IUnitReportInstruction unitReportInstruction = null;
                try
                {
                    // Resolved from the bare full name, then instantiated without running a
                    // constructor. The nested Unpack fills in its fields.
                    System.Type type = System.Type.GetType(typeName);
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
                    reportInstructions.Add(unitReportInstruction);
                }
                catch (Exception)
                {
                    throw;
                }
            }
            this.ReportInstructions = reportInstructions.ToArray();
        }
    }

    public GameEntityGUID UnitGUID { get; private set; }

    /// <summary>
    /// Entries for the action itself. Attack's derived Damage, DefenseReduction and IsRanged read
    /// only this list.
    /// </summary>
    public List<UnitActionInstruction.UnitActionInstructions> UnitActionsInstructions
    {
        get;
        set;
    }

    /// <summary>
    /// Entries that follow the action. They are packed and printed after UnitActionsInstructions.
    /// </summary>
    public List<UnitActionInstruction.UnitActionInstructions> PostUnitActionsInstructions
    {
        get;
        set;
    }

    public UnitActionInstruction.UnitActionType Type { get; private set; }

    /// <summary>
    /// Both lists start empty, so Pack and ToString work on a freshly constructed record.
    /// </summary>
    public UnitActionInstruction(UnitActionInstruction.UnitActionType type, GameEntityGUID unitGUID)
    {
        this.UnitGUID = unitGUID;
        this.Type = type;
        this.PostUnitActionsInstructions = new List<UnitActionInstruction.UnitActionInstructions>();
        this.UnitActionsInstructions = new List<UnitActionInstruction.UnitActionInstructions>();
    }

    /// <summary>
    /// Layout: the unit GUID, the action type byte, the count and entries of
    /// UnitActionsInstructions, then the count and entries of PostUnitActionsInstructions. Derived
    /// classes write their own fields after this.
    /// </summary>
    public virtual void Pack(BinaryWriter writer)
    {
        if (writer == null)
        {
            throw new ArgumentNullException("writer");
        }
        writer.Write((ulong)UnitGUID);
        writer.Write((byte)Type);
        writer.Write(this.UnitActionsInstructions.Count);
        for (int i = 0; i < this.UnitActionsInstructions.Count; i++)
        {
            this.UnitActionsInstructions[i].Pack(writer);
        }
        writer.Write(this.PostUnitActionsInstructions.Count);
        for (int i = 0; i < this.PostUnitActionsInstructions.Count; i++)
        {
            this.PostUnitActionsInstructions[i].Pack(writer);
        }
    }

    /// <summary>
    /// Each section heading is added only when its list is non-empty. Derived ToString methods
    /// append this text after their own header line.
    /// </summary>
    public override string ToString()
    {
        string description = string.Empty;
        if (this.UnitActionsInstructions.Count > 0)
        {
            description += "\n                    Instructions:\n";
        }
        description += this.InstructionsListToString(this.UnitActionsInstructions);
        if (this.PostUnitActionsInstructions.Count > 0)
        {
            description += "\n                    Post Instructions:\n";
        }
        description += this.InstructionsListToString(this.PostUnitActionsInstructions);
        return description;
    }

    /// <summary>
    /// Assigns new lists instead of clearing the old ones. This also covers instances created by
    /// GetUninitializedObject, whose lists are still null.
    /// </summary>
    public virtual void Unpack(BinaryReader reader)
    {
        if (reader == null)
        {
            throw new ArgumentNullException("reader");
        }
        UnitGUID = (GameEntityGUID)reader.ReadUInt64();
        Type = (UnitActionInstruction.UnitActionType)reader.ReadByte();
        int instructionCount = reader.ReadInt32();
        if (instructionCount < 0)
        {
            throw new Exception("Invalid unit action instruction count " + instructionCount);
        }
        this.UnitActionsInstructions = new List<UnitActionInstruction.UnitActionInstructions>();
        for (int i = 0; i < instructionCount; i++)
        {
            // Unpack must run on this local before Add, because Add stores a copy of the struct.
            UnitActionInstruction.UnitActionInstructions unitActionInstruction = new UnitActionInstruction.UnitActionInstructions(null, false);
            unitActionInstruction.Unpack(reader);
            this.UnitActionsInstructions.Add(unitActionInstruction);
        }
        instructionCount = reader.ReadInt32();
        if (instructionCount < 0)
        {
            throw new Exception("Invalid post unit action instruction count " + instructionCount);
        }
        this.PostUnitActionsInstructions = new List<UnitActionInstruction.UnitActionInstructions>();
        for (int i = 0; i < instructionCount; i++)
        {
            UnitActionInstruction.UnitActionInstructions unitActionInstruction = new UnitActionInstruction.UnitActionInstructions(null, false);
            unitActionInstruction.Unpack(reader);
            this.PostUnitActionsInstructions.Add(unitActionInstruction);
        }
    }

    /// <summary>
    /// Joins each entry's report instructions with newlines and separates entries with one newline,
    /// leaving none at the end. Example: entries holding [A, B] and [C] give A, B and C on three
    /// indented lines.
    /// </summary>
    protected string InstructionsListToString(List<UnitActionInstruction.UnitActionInstructions> instructionList)
    {
        string description = string.Empty;
        for (int i = 0; i < instructionList.Count; i++)
        {
            for (int j = 0; j < instructionList[i].ReportInstructions.Length; j++)
            {
                IUnitReportInstruction unitReportInstruction = instructionList[i].ReportInstructions[j];
                if (j < instructionList[i].ReportInstructions.Length - 1)
                {
                    description += string.Format("                        {0}\n", unitReportInstruction);
                }
                else
                {
                    description += string.Format("                        {0}", unitReportInstruction);
                }
            }
            if (i < instructionList.Count - 1)
            {
                description += "\n";
            }
        }
        return description;
    }
}
