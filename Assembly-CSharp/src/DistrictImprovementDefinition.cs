/*
 * Defines a district improvement as an industry constructible in the "DistrictImprovement"
 * category and default class.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;


[Serializable]
[DistrictImprovementWorldPlacementCursor]
public class DistrictImprovementDefinition : DepartmentOfIndustry.ConstructibleElement
{
	public static readonly string ReadOnlyCategory	= "DistrictImprovement";
	public static readonly string ReadOnlyDefaultClass = "ClassDistrict";

	public DistrictImprovementDefinition()
	{
		Category						= DistrictImprovementDefinition.ReadOnlyCategory;
		DefaultClass					= DistrictImprovementDefinition.ReadOnlyDefaultClass;
		// Starts with an empty cost array, never null.
		this.XmlSerializableCosts	    = new ConstructionCost[0];
		// Every instance is unique.
		IsUnique						= true;
	}
}
