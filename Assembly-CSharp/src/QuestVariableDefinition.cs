/*
 * Declares a named quest variable read from XML, with an integer value and an optional query whose
 * element name selects its kind.
 */
using Cyrotor.Query;
using Cyrotor.Query.Xml;
using System.Xml.Serialization;

public class QuestVariableDefinition
{
	[XmlAttribute]
	public string VarName
	{
		get;
		set;
	}

	[XmlAttribute]
	public int Value
	{
		get;
		set;
	}

	[XmlElement("First", typeof(XmlQueryFirst)), XmlElement("From", typeof(XmlQuery)), XmlElement("Limit", typeof(XmlQueryLimit)), XmlElement("Any", typeof(XmlQueryAny)), XmlElement("Last", typeof(XmlQueryLast))]
	public IQuery Query
	{
		get;
		set;
	}

	public QuestVariableDefinition()
	{
	}
}
