/*
 * Groups prerequisites for one target, read from XML, where the element name picks the concrete
 * type: interpreter, quest state, technology or path.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Xml.Serialization;

public class QuestPrerequisites
{
	[XmlIgnore]
	public StaticString Target
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite"), XmlElement(Type = typeof(QuestStatePrerequisite), ElementName = "QuestStatePrerequisite"), XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite"), XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	public Prerequisite[] Prerequisites
	{
		get;
		set;
	}

	/// <summary>
	/// The Target attribute goes through this string property to fill the StaticString, which is
	/// marked XmlIgnore.
	/// </summary>
	[XmlAttribute("Target")]
	public string XmlSerializableTarget
	{
		get
		{
			return this.Target;
		}
		set
		{
			this.Target = value;
		}
	}

	public QuestPrerequisites()
	{
	}
}
