/*
 * A quest instruction carrying a Message string that round-trips through Serialize and
 * Deserialize; Execute returns true for any message and changes no quest state.
 */
using System.IO;
using Cyrotor.Unity.Framework;
using StaticString = Cyrotor.StaticString;

public class QuestInstruction_Debug_Log : QuestInstruction
{
	public QuestInstruction_Debug_Log(StaticString message)
	{
		Message = message;
	}

	public string Message { get; set; }

	public override void Deserialize(BinaryReader reader)
	{
		Message = reader.ReadString();
	}

	public override bool Execute(Quest quest)
	{
		if (!StaticString.IsNullOrEmpty(Message))
		{
        }
		return true;
	}

	public override void Serialize(BinaryWriter writer)
	{
		writer.Write(Message);
	}
}
