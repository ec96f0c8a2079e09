/*
 * Describes a reward read from XML: a droplist name, a localization key and a pick count, which
 * defaults to zero.
 */
using Cyrotor;
using System.Xml.Serialization;

public class QuestRewardDefinition
{
	[XmlIgnore]
	public StaticString Droplist
	{
		get;
		set;
	}

	[XmlAttribute]
	public string LocalizationKey
	{
		get;
		set;
	}

	[XmlAttribute]
	public int Picks
	{
		get;
		set;
	}

	[XmlAttribute("Droplist")]
	public string XmlSerializableDroplist
	{
		get
		{
			return this.Droplist;
		}
		set
		{
			this.Droplist = value;
		}
	}

	public QuestRewardDefinition()
	{
		this.Picks = 0;
	}
}
