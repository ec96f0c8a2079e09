/*
 * A named group of AIScoring entries read from XML; the Name attribute is read and written as a
 * string and kept as a StaticString.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;

public class ScoringGroupDefinition
{
	[XmlElement(Type = typeof(AIScoring), ElementName = "AIScoring")]
	public AIScoring[] AIScorings { get; set; }

	[XmlIgnore]
	public StaticString Name { get; set; }

	[XmlAttribute("Name")]
	public string XmlSerializationName
	{
		get
		{
			return this.Name;
		}
		set
		{
			this.Name = value;
		}
	}

    public ScoringGroupDefinition()
    {
    }
}
