using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

[Serializable]
public class CityImprovementDefinition : DepartmentOfIndustry.ConstructibleElement, IParentDescriptorProvider
{
	public static readonly string ReadOnlyCategory = "CityImprovement";

	public static readonly string ReadOnlyDefaultClass = "ClassImprovement";

	public static readonly string SubCategoryCityHall = "SubCategoryCityHall";

	[System.Xml.Serialization.XmlElement(Type = typeof(ParentSimulationDescriptorReference), ElementName = "ParentSimulationDescriptorReference")]
	public ParentSimulationDescriptorReference[] DeportedSimulationDescriptors
	{
		get;
		set;
	}

	public CityImprovementDefinition()
	{
		base.Category = (StaticString)ReadOnlyCategory;
		base.DefaultClass = (StaticString)ReadOnlyDefaultClass;
		// Each city can hold at most one instance of a given improvement.
		base.IsUnique = true;
	}

	public IEnumerable<ParentSimulationDescriptorReference> GetParentDescriptors()
	{
		// With no deported descriptors the sequence is empty instead of failing.
		if (DeportedSimulationDescriptors == null)
		{
			yield break;
		}
		int num = 0;
		while (num < DeportedSimulationDescriptors.Length)
		{
			yield return DeportedSimulationDescriptors[num];
			num++;
		}
	}
}
