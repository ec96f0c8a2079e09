/*
 * Holds a list of unit design names as a droppable and moves it through XML and a binary stream.
 * The XML form is a UnitDesigns element with one UnitDesign child per name. The binary form is an
 * Int32 count followed by that many strings, and Serialize and Deserialize must keep that same
 * order.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class DroppableArmyDefinition : Droppable
{
	[XmlArray("UnitDesigns")]
	[XmlArrayItem(ElementName = "UnitDesign", Type = typeof(string))]
	public string[] UnitDesigns
	{
		get;
		set;
	}

	public DroppableArmyDefinition()
	{
	}

	public override void ReadXml(XmlReader reader)
	{
		List<string> unitDesignNames = new List<string>();
		reader.ReadStartElement("UnitDesigns");
		// Reads UnitDesign children until the next node is not a start element, so an empty
		// UnitDesigns element gives an empty array.
		while (reader.IsStartElement())
		{
			unitDesignNames.Add(reader.ReadElementString("UnitDesign"));
		}
		reader.ReadEndElement("UnitDesigns");
		this.UnitDesigns = unitDesignNames.ToArray();
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteStartElement("UnitDesigns");
        // A null list is written as an empty UnitDesigns element, which reads back as an empty
        // array rather than null.
        string[] plans = UnitDesigns ?? new string[0];
        for (int i = 0; i < plans.Length; i = i + 1)
		{
			string value = plans[i];
			writer.WriteElementString("UnitDesign", value);
		}
		writer.WriteEndElement();
	}

	public override string ToString()
	{
		string description = string.Format("Droppable Army definition (UnitTypes.Length: {0})", this.UnitDesigns.Length);
		for (int i = 0; i < this.UnitDesigns.Length; i++)
		{
			description += " " + this.UnitDesigns[i];
		}
		return description;
	}

	public override void Deserialize(System.IO.BinaryReader reader)
	{
		int unitDesignCount = reader.ReadInt32();
		if (unitDesignCount < 0)
		{
			throw new System.IO.InvalidDataException("Negative element count.");
		}
		System.IO.Stream stream = reader.BaseStream;
		// Each string carries at least a one-byte length prefix, so a count larger than the bytes
		// left cannot be valid. With 10 bytes left, a count of 11 throws before the array is
		// allocated. Streams that cannot seek skip this check.
		if (stream.CanSeek && unitDesignCount > stream.Length - stream.Position)
		{
			throw new System.IO.EndOfStreamException();
		}
		this.UnitDesigns = new string[unitDesignCount];
        for (int i = 0; i < unitDesignCount; i++)
		{
			this.UnitDesigns[i] = reader.ReadString();
		}
	}

	public override void Serialize(System.IO.BinaryWriter writer)
	{
		// Null is written as a count of zero, so it deserializes to an empty array.
		if (this.UnitDesigns == null)
		{
			writer.Write(0);
			return;
		}
		writer.Write(this.UnitDesigns.Length);
        foreach (string value in this.UnitDesigns)
        {
            writer.Write(value);
        }
	}
}
