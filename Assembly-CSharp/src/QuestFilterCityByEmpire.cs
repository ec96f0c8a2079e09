/*
 * Keeps a city whose owning empire index equals the given empire's, or differs from it when
 * Inverted is set.
 */
using System;
using System.Xml.Serialization;

public class QuestFilterCityByEmpire
{
	[XmlAttribute("Inverted")]
	public bool Inverted
	{
		get;
		set;
	}

	[XmlAttribute("EmpireVarName")]
	public string EmpireVarName
	{
		get;
		set;
	}

	public QuestFilterCityByEmpire()
	{
		this.EmpireVarName = string.Empty;
		this.Inverted = false;
	}

	public bool Check(City cityToCheck, Empire cityOwner)
	{
		if (this.Inverted)
		{
			// Empires are compared by index, not by reference.
			return cityToCheck.Empire.Index != cityOwner.Index;
		}
		return cityToCheck.Empire.Index == cityOwner.Index;
	}
}
