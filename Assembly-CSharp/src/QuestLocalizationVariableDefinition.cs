/*
 * Declares a localization variable whose key is stored as the variable name.
 */
using Cyrotor.Query.Xml;
using System.Xml.Serialization;

public class QuestLocalizationVariableDefinition : QuestVariableDefinition
{
	[XmlIgnore]
	protected string source;

	[XmlAttribute]
	public string LocalizationKey
	{
		get
		{
			return this.VarName;
		}
		set
		{
			this.VarName = value;
		}
	}

	[XmlAttribute("Source")]
	public string XmlSerializableSource
	{
		get
		{
			return this.source;
		}
		set
		{
			// Setting the source builds the query on the spot, so source X queries
			// X.$LocalizedName.
			XmlQuery xmlQuery = new XmlQuery();
			xmlQuery.XmlSerializableSource = value + ".$LocalizedName";
			this.Query = xmlQuery;
			this.source = value;
		}
	}

	public QuestLocalizationVariableDefinition()
	{
	}
}
