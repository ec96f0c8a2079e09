/*
 * Base quest instruction: all three methods are virtual, the defaults read and write nothing, and
 * Execute returns false.
 */
using System.IO;
using Cyrotor.IO;

public class QuestInstruction : IBinarySerializable
{
    public QuestInstruction()
    {
    }

    public virtual void Deserialize(BinaryReader reader)
    {
    }

    public virtual void Serialize(BinaryWriter writer)
    {
    }

    public virtual bool Execute(Quest quest)
    {
        return false;
    }
}
