/*
 * Term definition that holds a list of named booster references read from XML.
 */
using Cyrotor.Unity.Xml;
using Cyrotor.Xml.Serialization;
using System.Xml.Serialization;

public class DiplomaticTermBoosterExchangeDefinition : DiplomaticTermDefinition
{
	#region Constructors

	#endregion

	#region Ancillaries

	/// <summary>
	/// Wraps the array so the XML holds a BoosterList element with repeated BoosterReference
	/// children.
	/// </summary>
	public class BoosterList
	{
		[XmlElement("BoosterReference")]
		public XmlNamedReference[] BoosterReferences { get; private set; }
	}

	#endregion

	#region Properties

	[XmlElement("BoosterList")]
	public BoosterList Boosters { get; private set; }

	#endregion
}
