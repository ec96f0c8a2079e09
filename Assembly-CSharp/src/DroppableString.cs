/*
 * Defines a droppable that carries a plain string value, which can be read and written as XML or
 * in binary form.
 */
using System.IO;
using System.Xml.Serialization;
using Cyrotor.Xml;

public class DroppableString : Droppable
{
	public DroppableString()
	{
	}

	public override void ReadXml(XmlReader reader)
	{
		// Moves past the wrapper's start tag so the Value child element can be read.
		reader.ReadStartElement();
		this.Value = reader.ReadElementString<string>("Value");
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteElementString<string>("Value", this.Value);
	}

	[XmlAttribute(AttributeName = "Value")]
	public string Value { get; set; }

	public override void Deserialize(BinaryReader reader)
	{
		// Reads the length-prefixed string that Serialize writes with BinaryWriter, so the two
		// must stay in step.
		this.Value = reader.ReadString();
	}

	public override void Serialize(BinaryWriter writer)
	{
		writer.Write(this.Value);
	}

	public override string ToString()
	{
		return string.Format("Droppable string (value: '{0}')", this.Value);
	}
}
