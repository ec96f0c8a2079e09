/*
 * Describes an empire plan that is loaded from XML. The "Class" attribute goes through
 * XmlSerializableClass into EmpirePlanClass. Nested reference elements are resolved on demand into
 * the definitions they unlock.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Xml;

public class EmpirePlanDefinition : DepartmentOfPlanificationAndDevelopment.ConstructibleElement
{
	public EmpirePlanDefinition()
	{
		base.DefaultClass = "EmpirePlanClass";
	}

	[XmlIgnore]
	public StaticString EmpirePlanClass { get; protected set; }

	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "EmpirePlanDefinitionReference")]
	public XmlNamedReference[] EmpirePlanDefinitionReferences { get; set; }

	[XmlIgnore]
	public EmpirePlanDefinition[] EmpirePlanDefinitionUnlocks
	{
		get
		{
			// The private field is passed by ref, so the helper can fill it and later reads can
			// reuse it.
			return XmlNamedReference.GetInstancesFromXmlReferences<EmpirePlanDefinition, DepartmentOfPlanificationAndDevelopment.ConstructibleElement>(EmpirePlanDefinitionReferences, ref this.empirePlanDefinitionUnlocks);
		}
	}

	[XmlAttribute(AttributeName = "Level")]
	public int EmpirePlanLevel { get; set; }

	[XmlAttribute(AttributeName = "Class")]
	public string XmlSerializableClass
	{
		get
		{
			return this.EmpirePlanClass;
		}
		set
		{
			this.EmpirePlanClass = value;
		}
	}

	private EmpirePlanDefinition[] empirePlanDefinitionUnlocks;
}
