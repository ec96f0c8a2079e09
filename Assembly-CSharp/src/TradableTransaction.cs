/*
 * Records one market trade: its type, empire, turn, GUI reference name, quantity and price. The
 * parameterless constructor is for loading, after which ReadXml fills every property from
 * attributes. WriteXml emits the same six attributes. Only Price can be set from outside the
 * class.
 */
using System;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class TradableTransaction : IXmlSerializable
{
	public uint EmpireIndex { get; private set; }

	public string GuiElementReferenceName { get; private set; }

	public float Price { get; set; }

	public float Quantity { get; private set; }

	public uint Turn { get; private set; }

	public TradableTransactionType Type { get; private set; }

	public TradableTransaction()
	{
	}

	public TradableTransaction(TradableTransactionType tradableTransactionType, uint empireIndex, uint turn, string guiElementReferenceName, float quantity, float price)
	{
		this.Type = tradableTransactionType;
		this.EmpireIndex = empireIndex;
		this.Turn = turn;
		this.GuiElementReferenceName = guiElementReferenceName;
		this.Quantity = quantity;
		this.Price = price;
	}

	public void ReadXml(XmlReader reader)
	{
		this.EmpireIndex = reader.GetAttribute<uint>("EmpireIndex");
		this.GuiElementReferenceName = reader.GetAttribute<string>("GuiElementReferenceName");
		this.Price = reader.GetAttribute<float>("Price");
		this.Quantity = reader.GetAttribute<float>("Quantity");
		this.Turn = reader.GetAttribute<uint>("Turn");
		// The transaction type is stored as one byte, so a saved value round-trips only if the
		// enum value fits in 0 to 255.
		this.Type = (TradableTransactionType)reader.GetAttribute<byte>("TradableTransactionType");
		// Every attribute is read before ReadStartElement, which moves the reader past the
		// element's start tag.
		reader.ReadStartElement();
	}

	public void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<uint>("EmpireIndex", this.EmpireIndex);
		writer.WriteAttributeString("GuiElementReferenceName", this.GuiElementReferenceName);
		writer.WriteAttributeString<float>("Price", this.Price);
		writer.WriteAttributeString<float>("Quantity", this.Quantity);
		writer.WriteAttributeString<uint>("Turn", this.Turn);
		writer.WriteAttributeString<byte>("TradableTransactionType", (byte)this.Type);
	}
}
