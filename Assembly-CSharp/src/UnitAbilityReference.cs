using System.Xml.Serialization;
using Cyrotor;

/// <summary>
/// Names a unit ability (a row of the UnitAbility database) at a level, read from the Name and Level attributes.
/// </summary>
public class UnitAbilityReference
{
	public UnitAbilityReference()
	{
	}

	public UnitAbilityReference(string name, int level)
	{
		this.Name = name;
		this.Level = level;
	}

	[XmlIgnore]
	public StaticString Name { get; private set; }

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get { return this.Name; }
		set { this.Name = value; }
	}

	[XmlAttribute("Level")]
	public int Level { get; set; }
}
