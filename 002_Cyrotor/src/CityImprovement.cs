using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class CityImprovement : SimulationObjectWrapper, IXmlSerializable, IGameEntity, IDescriptorEffectProvider
{
	public CityImprovementDefinition CityImprovementDefinition { get; internal set; }

	public GameEntityGUID GUID { get; private set; }

	public City City { get; set; }

	StaticString IDescriptorEffectProvider.DefaultClass => CityImprovementDefinition.DefaultClass;

	/// <summary>
	/// The simulation object name is derived from the GUID, so each instance needs a distinct GUID.
	/// </summary>
	public CityImprovement(GameEntityGUID guid) : base((StaticString)("CityImprovement#" + guid))
	{
		GUID = guid;
	}

	IEnumerable<SimulationDescriptor> IDescriptorEffectProvider.GetDescriptors()
	{
		return CityImprovementDefinition.Descriptors;
	}

	public override void ReadXml(XmlReader reader)
	{
		// The Guid attribute must be taken before base.ReadXml advances the reader.
		GUID = new GameEntityGUID(reader.GetAttribute<ulong>("Guid"));
		base.ReadXml(reader);
		string definitionName = reader.ReadElementString("Definition");
		// If the name is unknown, or names a constructible that is not a
		// CityImprovementDefinition, the definition stays null. DefaultClass and GetDescriptors
		// then throw.
		if (Databases.GetDatabase<DepartmentOfIndustry.ConstructibleElement>(true).TryGetValue((StaticString)definitionName, out var value))
		{
			CityImprovementDefinition = value as CityImprovementDefinition;
		}
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString("Guid", (ulong)GUID);
		base.WriteXml(writer);
		writer.WriteElementString("Definition", CityImprovementDefinition.Name);
	}
}
