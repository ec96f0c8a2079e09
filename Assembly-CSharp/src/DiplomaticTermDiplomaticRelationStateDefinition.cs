/*
 * Defines a diplomatic term that refers to a diplomatic relation state, keeping the reference as a
 * StaticString that XML serialization reads and writes as a plain string through a converting
 * property.
 */
using System.Xml.Serialization;
using Cyrotor;

public class DiplomaticTermDiplomaticRelationStateDefinition : DiplomaticTermDefinition
{
	public DiplomaticTermDiplomaticRelationStateDefinition()
	{
	}

	[XmlIgnore]
	public StaticString DiplomaticRelationStateReference { get; protected set; }

	[XmlElement("DiplomaticRelationStateReference")]
	public string XmlSerializableDiplomaticRelationStateReference
	{
		get { return (string)this.DiplomaticRelationStateReference; }
		set { this.DiplomaticRelationStateReference = (StaticString)value; }
	}
}
