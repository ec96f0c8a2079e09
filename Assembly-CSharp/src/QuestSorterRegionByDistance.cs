/*
 * Orders regions by the distance from each region's barycenter to a reference position, nearest
 * first by default or farthest first when SortBy is Farest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

public class QuestSorterRegionByDistance
{
	public enum SortingType
	{
		Nearest,
		Farest
	}

	[XmlAttribute("PositionToCompareVarName")]
	public string PositionToCompareVarName
	{
		get;
		set;
	}

	[XmlAttribute("SortBy")]
	public QuestSorterRegionByDistance.SortingType SortBy
	{
		get;
		set;
	}

	public QuestSorterRegionByDistance()
	{
		this.SortBy = QuestSorterRegionByDistance.SortingType.Nearest;
	}

	public IEnumerable<Region> Sort(IEnumerable<Region> regions, WorldPosition referencePosition, IWorldPositionningService worldPositionningService)
	{
		if (regions.Count((Region match) => match != null) == 0)
		{
			// When the input holds no non-null region, null is returned rather than an empty list.
			return null;
		}
		// Sorting a new list leaves the caller's sequence untouched.
		List<Region> result = new List<Region>(regions.Where((Region match) => match != null));
		if (this.SortBy == QuestSorterRegionByDistance.SortingType.Farest)
		{
			// Negating the comparison reverses the order: distances 2, 7, 4 come out as 7, 4, 2.
			result.Sort((Region left, Region right) => -1 * worldPositionningService.GetDistance(left.Barycenter, referencePosition).CompareTo(worldPositionningService.GetDistance(right.Barycenter, referencePosition)));
		}
		else
		{
			result.Sort((Region left, Region right) => worldPositionningService.GetDistance(left.Barycenter, referencePosition).CompareTo(worldPositionningService.GetDistance(right.Barycenter, referencePosition)));
		}
		return result;
	}
}
