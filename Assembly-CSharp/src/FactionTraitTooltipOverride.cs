/*
 * XML-loaded tooltip override of type Constructible or Technology; the StaticString name is
 * serialized through a string property mapped to the OverrideName attribute.
 */
using Cyrotor;
using System;
using System.Xml.Serialization;

public class FactionTraitTooltipOverride
{
	public enum OverrideType
	{
		Constructible,
		Technology
	}

	[XmlIgnore]
	public StaticString OverrideName { get; set; }

	[XmlAttribute]
	public FactionTraitTooltipOverride.OverrideType Type { get; set; }

	[XmlAttribute("OverrideName")]
	public string XmlSerializableOverrideName
	{
		get
		{
			return this.OverrideName;
		}
		set
		{
			this.OverrideName = value;
		}
	}
}
