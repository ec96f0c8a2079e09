/*
 * Constructible element definition for point-of-interest improvements, with a fixed category and
 * default class assigned in the constructor. XmlSerializer sees only the string-typed
 * XmlSerializable properties, which convert to and from the StaticString properties marked
 * XmlIgnore. NextUpgradeName and PointOfInterestTemplateName are therefore loaded from XML
 * elements of those names.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;

[PointOfInterestImprovementWorldPlacementCursor]
[Serializable]
public class PointOfInterestImprovementDefinition : DepartmentOfIndustry.ConstructibleElement
{
	public PointOfInterestImprovementDefinition() : base()
	{
		Category = ReadOnlyCategory;
		DefaultClass = ReadOnlyDefaultClass;
	}

	[XmlElement("NextUpgradeName")]
	public string XmlSerializableNextUpgradeName
	{
		get
		{
			return NextUpgradeName;
		}
		set
		{
			NextUpgradeName = value;
		}
	}

	[XmlIgnore]
	public StaticString NextUpgradeName
	{
		get;
		set;
	}

	[XmlElement("PointOfInterestTemplateName")]
	public string XmlSerializablePointOfInterestTemplateName
	{
		get
		{
			return PointOfInterestTemplateName;
		}
		set
		{
			PointOfInterestTemplateName = value;
		}
	}

	[XmlIgnore]
	public StaticString PointOfInterestTemplateName
	{
		get;
		set;
	}

	public static readonly string ReadOnlyCategory = "PointOfInterestImprovement";
	public static readonly string ReadOnlyDefaultClass = "ClassPointOfInterest";
}
