/*
 * A quest instruction that sets the quest's QuestState to State; the state is stored in binary as
 * its int value, so renumbering QuestState members changes what saved data means.
 */
using System.IO;
using System.Xml.Serialization;

public class QuestInstruction_UpdateQuest : QuestInstruction
{
	public QuestInstruction_UpdateQuest(QuestState state)
	{
		State = state;
	}

	[XmlAttribute]
	public QuestState State { get; set; }

	public override void Deserialize(BinaryReader reader)
	{
		State = (QuestState)reader.ReadInt32();
	}

	public override bool Execute(Quest quest)
	{
		quest.QuestState = State;
		return true;
	}

	public override void Serialize(BinaryWriter writer)
	{
		writer.Write((int)State);
	}
}
