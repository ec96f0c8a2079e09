/*
 * Keeps continent regions, or with Inverted set from XML keeps only regions that are not
 * continents.
 */
using System.Xml.Serialization;

public class QuestFilterRegionIsContinent
{
	[XmlAttribute("Inverted")]
	public bool Inverted
	{
		get;
		set;
	}

	public QuestFilterRegionIsContinent()
	{
	}

	public bool Check(Region regionToCheck)
	{
		if (this.Inverted)
		{
			return !regionToCheck.IsContinent;
		}
		return regionToCheck.IsContinent;
	}
}
