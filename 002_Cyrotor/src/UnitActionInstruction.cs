using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

public abstract class UnitActionInstruction : IReportInstruction, IUnitReportInstruction
{
    public enum UnitActionType
    {
        Attack,
        Defend,
        Move,
        Wait,
        Death,
        TargetDeath
    }

    public struct UnitActionInstructions
    {
        public BattleAction BattleAction { get; private set; }

        public bool Critical { get; private set; }

        public IUnitReportInstruction[] ReportInstructions
        {
            get;
            set;
        }

        public UnitActionInstructions(BattleAction battleAction, bool critical = false)
        {
            this.BattleAction = battleAction;
            this.ReportInstructions = null;
            this.Critical = critical;
        }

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
            bool flag = reader.ReadBoolean();
            if (flag)
            {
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

            int num = reader.ReadInt32();
            if (num < 0)
            {
                throw new Exception("Invalid report instruction count " + num);
            }
            List<IUnitReportInstruction> reportInstructions = new List<IUnitReportInstruction>();
            for (int i = 0; i < num; i++)
            {
                string text = reader.ReadString();
                IUnitReportInstruction unitReportInstruction = null;
                try
                {
                    System.Type type = System.Type.GetType(text);
                    if (type == null)
                    {
                        throw new Exception("Can't get instruction type " + text);
                    }
                    unitReportInstruction = (FormatterServices.GetUninitializedObject(type) as IUnitReportInstruction);
                    if (unitReportInstruction == null)
                    {
                        throw new Exception("Can't create instance of type " + text);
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

    public List<UnitActionInstruction.UnitActionInstructions> UnitActionsInstructions
    {
        get;
        set;
    }

    public List<UnitActionInstruction.UnitActionInstructions> PostUnitActionsInstructions
    {
        get;
        set;
    }

    public UnitActionInstruction.UnitActionType Type { get; private set; }

    public UnitActionInstruction(UnitActionInstruction.UnitActionType type, GameEntityGUID unitGUID)
    {
        this.UnitGUID = unitGUID;
        this.Type = type;
        this.PostUnitActionsInstructions = new List<UnitActionInstruction.UnitActionInstructions>();
        this.UnitActionsInstructions = new List<UnitActionInstruction.UnitActionInstructions>();
    }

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

    public override string ToString()
    {
        string text = string.Empty;
        if (this.UnitActionsInstructions.Count > 0)
        {
            text += "\n                    Instructions:\n";
        }
        text += this.InstructionsListToString(this.UnitActionsInstructions);
        if (this.PostUnitActionsInstructions.Count > 0)
        {
            text += "\n                    Post Instructions:\n";
        }
        text += this.InstructionsListToString(this.PostUnitActionsInstructions);
        return text;
    }

    public virtual void Unpack(BinaryReader reader)
    {
        if (reader == null)
        {
            throw new ArgumentNullException("reader");
        }
        UnitGUID = (GameEntityGUID)reader.ReadUInt64();
        Type = (UnitActionInstruction.UnitActionType)reader.ReadByte();
        int num = reader.ReadInt32();
        if (num < 0)
        {
            throw new Exception("Invalid unit action instruction count " + num);
        }
        this.UnitActionsInstructions = new List<UnitActionInstruction.UnitActionInstructions>();
        for (int i = 0; i < num; i++)
        {
            UnitActionInstruction.UnitActionInstructions unitActionInstruction = new UnitActionInstruction.UnitActionInstructions(null, false);
            unitActionInstruction.Unpack(reader);
            this.UnitActionsInstructions.Add(unitActionInstruction);
        }
        num = reader.ReadInt32();
        if (num < 0)
        {
            throw new Exception("Invalid post unit action instruction count " + num);
        }
        this.PostUnitActionsInstructions = new List<UnitActionInstruction.UnitActionInstructions>();
        for (int i = 0; i < num; i++)
        {
            UnitActionInstruction.UnitActionInstructions unitActionInstruction = new UnitActionInstruction.UnitActionInstructions(null, false);
            unitActionInstruction.Unpack(reader);
            this.PostUnitActionsInstructions.Add(unitActionInstruction);
        }
    }

    protected string InstructionsListToString(List<UnitActionInstruction.UnitActionInstructions> instructionList)
    {
        string text = string.Empty;
        for (int i = 0; i < instructionList.Count; i++)
        {
            for (int j = 0; j < instructionList[i].ReportInstructions.Length; j++)
            {
                IUnitReportInstruction unitReportInstruction = instructionList[i].ReportInstructions[j];
                if (j < instructionList[i].ReportInstructions.Length - 1)
                {
                    text += string.Format("                        {0}\n", unitReportInstruction);
                }
                else
                {
                    text += string.Format("                        {0}", unitReportInstruction);
                }
            }
            if (i < instructionList.Count - 1)
            {
                text += "\n";
            }
        }
        return text;
    }
}
