/*
 * Keeps ocean regions, or with Inverted set from XML keeps only non-ocean regions.
 */
using System.Xml.Serialization;

public class QuestFilterRegionIsOcean
{
	[XmlAttribute("Inverted")]
	public bool Inverted
	{
		get;
		set;
	}

	public QuestFilterRegionIsOcean()
	{
	}

	public bool Check(Region regionToCheck)
	{
		if (this.Inverted)
		{
			return !regionToCheck.IsOcean;
		}
		return regionToCheck.IsOcean;
	}
}
