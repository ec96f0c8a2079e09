using System;
using System.Xml.Serialization;
using Cyrotor;

/// <summary>
/// A city construction that performs an action on the city once completed (e.g. "Raze": the city is razed the next
/// turn).
/// </summary>
[Serializable]
public class CityConstructibleActionDefinition : DepartmentOfIndustry.ConstructibleElement
{
	public static readonly string ReadOnlyCategory = "CityConstructibleAction";

	public CityConstructibleActionDefinition()
	{
		base.Category = CityConstructibleActionDefinition.ReadOnlyCategory;
	}

	[XmlIgnore]
	public StaticString Action { get; set; }

	[XmlAttribute("Action")]
	public string XmlSerializableAction
	{
		get
		{
			return (string)this.Action;
		}
		set
		{
			this.Action = value;
		}
	}
}
