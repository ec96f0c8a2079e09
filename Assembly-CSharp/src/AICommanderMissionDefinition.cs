/*
 * Data-table row describing one commander mission: its name, the category tags a commander asks
 * for (the commander's category plus the kind of mission, e.g. "Defense Garrison"), the mission
 * class that runs it and named parameters read by that class on Load.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Data-table entry for a commander mission: category tags, the mission type and its parameters.
/// </summary>
public class AICommanderMissionDefinition : IDatatableElement
{
	public AICommanderMissionDefinition()
	{
		this.Category = new Tags();
		this.Parameters = new AICommanderMissionDefinition.Parameter[0];
	}

	[XmlIgnore]
	public StaticString Name { get; private set; }

	[XmlAttribute("Name")]
	public string XmlSerializableName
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

	[XmlIgnore]
	public Tags Category { get; private set; }

	[XmlAttribute("Category")]
	public string XmlSerializableCategory
	{
		get
		{
			return this.Category.ToString();
		}
		set
		{
			this.Category = (Tags)value;
		}
	}

	/// <summary>
	/// Name of the AICommanderMission class that runs the mission.
	/// </summary>
	[XmlAttribute("Type")]
	public string Type { get; set; }

	[XmlElement("Parameter")]
	public AICommanderMissionDefinition.Parameter[] Parameters { get; set; }

	public bool TryGetValue(StaticString name, out string value)
	{
		if (this.Parameters != null)
		{
			for (int i = 0; i < this.Parameters.Length; i++)
			{
				if (this.Parameters[i].Name == name)
				{
					value = this.Parameters[i].Value;
					return true;
				}
			}
		}
		value = null;
		return false;
	}

	public class Parameter
	{
		[XmlAttribute]
		public string Name { get; set; }

		[XmlAttribute]
		public string Value { get; set; }
	}

	/// <summary>
	/// The kinds of commanders; the name of each is the first tag of its missions' categories.
	/// </summary>
	public enum AICommanderCategory
	{
		DefaultBehavior,
		Colonization,
		Exploration,
		Defense,
		War,
		Pacification,
		Roaming,
		Regroup,
		Quest
	}
}
