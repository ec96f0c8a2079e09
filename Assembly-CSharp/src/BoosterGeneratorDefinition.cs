using System;
using System.Xml.Serialization;
using Cyrotor;

/// <summary>
/// A city construction whose completion buys out and activates a booster for the constructing empire.
/// </summary>
[Serializable]
public class BoosterGeneratorDefinition : DepartmentOfIndustry.ConstructibleElement
{
	public static readonly string ReadOnlyCategory = "BoosterGenerator";

	public BoosterGeneratorDefinition()
	{
		base.Category = BoosterGeneratorDefinition.ReadOnlyCategory;
	}

	[XmlIgnore]
	public StaticString BoosterDefinitionName { get; set; }

	[XmlAttribute("BoosterDefinitionName")]
	public string XmlSerializableBoosterDefinitionName
	{
		get
		{
			return (string)this.BoosterDefinitionName;
		}
		set
		{
			this.BoosterDefinitionName = value;
		}
	}
}
