/*
 * Keeps a region whose city belongs to the given empire, judged by empire index, or with Inverted
 * set keeps every other region.
 */
using System;
using System.Xml.Serialization;

public class QuestFilterRegionByEmpire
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

	public QuestFilterRegionByEmpire()
	{
		this.EmpireVarName = string.Empty;
		this.Inverted = false;
	}

	public bool Check(Region regionToCheck, Empire regionOwner)
	{
		if (this.Inverted)
		{
			// A region with no city counts as not owned, so it passes only when inverted.
			return regionToCheck.City == null || regionToCheck.City.Empire.Index != regionOwner.Index;
		}
		return regionToCheck.City != null && regionToCheck.City.Empire.Index == regionOwner.Index;
	}
}
