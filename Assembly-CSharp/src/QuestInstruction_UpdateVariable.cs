/*
 * A quest instruction that writes Value into the quest variable named VarName, adding a
 * zero-initialized variable when none exists, and then passes the value as progression to the step
 * named VarName, if there is one. Its behaviour matches QuestInstruction_UpdateRegisterVariable.
 */
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;

public class QuestInstruction_UpdateVariable : QuestInstruction
{
	public QuestInstruction_UpdateVariable(StaticString varName, int value)
	{
		VarName = varName;
		Value = value;
	}

	public int Value { get; set; }

	public StaticString VarName { get; set; }

	public override void Deserialize(BinaryReader reader)
	{
		VarName = reader.ReadString();
		Value = reader.ReadInt32();
	}

	public override bool Execute(Quest quest)
	{
		QuestRegisterVariable questRegisterVariable;
		// A variable missing from the quest is added before the assignment, so Execute has no
		// failure path and returns true.
		if (!quest.QuestVariables.TryGetValue(VarName, out questRegisterVariable))
		{
			questRegisterVariable = new QuestRegisterVariable(0);
			quest.QuestVariables.Add(VarName, questRegisterVariable);
		}
		questRegisterVariable.Value = Value;
		QuestStep questStep = quest.QuestDefinition.Steps.FirstOrDefault(match => match.Name == VarName);
		if (questStep != null)
		{
			quest.OnStepProgressionChange(questStep, Value);
		}
		return true;
	}

	public override void Serialize(BinaryWriter writer)
	{
		writer.Write(VarName);
		writer.Write(Value);
	}
}
