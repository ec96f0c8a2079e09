/*
 * Ties this world placement cursor attribute to the DistrictImprovementWorldPlacementCursor class,
 * which its Type override returns.
 */
using System;

public class DistrictImprovementWorldPlacementCursorAttribute : WorldPlacementCursorAttribute
{
	public DistrictImprovementWorldPlacementCursorAttribute()
	{
	}

	public override Type Type
	{
		get { return typeof(DistrictImprovementWorldPlacementCursor); }
	}
}
