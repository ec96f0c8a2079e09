/*
 * A quest instruction that sets a named quest variable to Value, first creating it with 0 if the
 * quest lacks it, and reports progress to the quest step with the same name. The name and value
 * round-trip as a string, then an int.
 */
using System.IO;
using System.Linq;
using Cyrotor;

public class QuestInstruction_UpdateRegisterVariable : QuestInstruction
{
	public QuestInstruction_UpdateRegisterVariable(StaticString varName, int value)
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
		if (!quest.QuestVariables.TryGetValue(VarName, out questRegisterVariable))
		{
			questRegisterVariable = new QuestRegisterVariable(0);
			quest.QuestVariables.Add(VarName, questRegisterVariable);
		}
		questRegisterVariable.Value = Value;
		// Only a step whose Name equals VarName is notified; for any other variable, only the
		// stored value changes.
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
