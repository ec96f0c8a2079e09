/*
 * Holds a single integer drop, the quantity shown by ToString, and moves it through XML as a Value
 * child element or through binary as one Int32.
 */
using System.IO;
using System.Xml.Serialization;
using Cyrotor.Xml;

public class DroppableInteger : Droppable
{
	[XmlAttribute]
	public int Value
	{
		get;
		set;
	}

	public DroppableInteger()
	{
	}

	public override void ReadXml(XmlReader reader)
	{
		reader.ReadStartElement();
		this.Value = reader.ReadElementString<int>("Value");
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteElementString<int>("Value", this.Value);
	}

	public override void Deserialize(BinaryReader reader)
	{
		// Reads exactly the four bytes Serialize writes, so both sides must stay in step.
		this.Value = reader.ReadInt32();
	}

	public override void Serialize(BinaryWriter writer)
	{
		writer.Write(this.Value);
	}

	public override string ToString()
	{
		return string.Format("Droppable Integer (Quantity: {0})", this.Value);
	}
}
