/*
 * Carries the region that just became highlighted to handlers of the highlight-change event.
 */
using System;

public class HighlightedRegionChangeEventArgs : EventArgs
{
	public Region HighlightedRegion
	{
		get;
		private set;
	}

	public HighlightedRegionChangeEventArgs(Region highlightedRegion)
	{
		this.HighlightedRegion = highlightedRegion;
	}
}
