/*
 * Placement cursor attribute whose Type reports PointOfInterestImprovementWorldPlacementCursor as
 * the cursor class it designates.
 */
using System;

public class PointOfInterestImprovementWorldPlacementCursorAttribute : WorldPlacementCursorAttribute
{
	public PointOfInterestImprovementWorldPlacementCursorAttribute()
	{
	}

	public override Type Type
	{
		get { return typeof(PointOfInterestImprovementWorldPlacementCursor); }
	}
}
