/*
 * Datatable element for a score: a tag set plus references to statistics, each with a weight.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Xml;

public class GameScoreDefinition : DatatableElement
{
	public GameScoreDefinition()
	{
		this.Tags = new Tags();
	}

	[XmlIgnore]
	public Tags Tags { get; private set; }

	/// <summary>
	/// Tags are serialized as one string attribute, converted through Tags' string conversions in
	/// both directions.
	/// </summary>
	[XmlAttribute("Tags")]
	public string XmlSerializableTags
	{
		get { return this.Tags.ToString(); }
		set { this.Tags = (Tags)value; }
	}

	[XmlElement("WeighedGameStatisticReference")]
	public WeighedGameStatisticReference[] WeighedGameStatisticReferences { get; set; }

	#region Nested Classes & Enumerations

	public class WeighedGameStatisticReference : XmlNamedReference
	{
		public WeighedGameStatisticReference()
		{
			// Weight defaults to 1 when the attribute is absent.
			this.Weight = 1.0f;
		}

		[XmlAttribute]
		public float Weight { get; set; }
	}

	#endregion
}
