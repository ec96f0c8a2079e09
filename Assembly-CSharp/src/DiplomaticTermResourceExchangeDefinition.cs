/*
 * Term definition that holds a list of named tradable resource references read from XML.
 */
using Cyrotor.Unity.Xml;
using Cyrotor.Xml.Serialization;
using System.Xml.Serialization;

public class DiplomaticTermResourceExchangeDefinition : DiplomaticTermDefinition
{
	#region Constructors

	#endregion

	#region Ancillaries

	/// <summary>
	/// Wraps the array so the XML holds a TradableResourceList element with repeated
	/// TradableResourceReference children.
	/// </summary>
	public class TradableResourceList
	{
		[XmlElement("TradableResourceReference")]
		public XmlNamedReference[] TradableResourceReferences { get; private set; }
	}

	#endregion

	#region Properties

	[XmlElement("TradableResourceList")]
	public TradableResourceList TradableResources { get; private set; }

	#endregion
}
