/*
 * Term definition that adds a reference to a diplomatic relation state, stored as a StaticString
 * and read from XML.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml.Serialization;
using System.Xml.Serialization;

public class DiplomaticRelationStateTermDefinition : DiplomaticTermDefinition
{
	#region Constructors

	#endregion

	#region Properties

	[XmlIgnore]
	public StaticString DiplomaticRelationStateReference { get; set; }

	/// <summary>
	/// Read as a child element, not an attribute, and converted to and from StaticString.
	/// </summary>
	[XmlElement("DiplomaticRelationStateReference")]
	public string XmlSerializableDiplomaticRelationStateReference
	{
		get
		{
			return this.DiplomaticRelationStateReference;
		}
		set
		{
			this.DiplomaticRelationStateReference = value;
		}
	}

	#endregion
}
