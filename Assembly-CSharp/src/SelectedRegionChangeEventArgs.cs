/*
 * Carries the newly selected region; as a CancelEventArgs, it lets handlers set Cancel.
 */
using System.ComponentModel;

public class SelectedRegionChangeEventArgs : CancelEventArgs
{
	public Region SelectedRegion
	{
		get;
		private set;
	}

	public SelectedRegionChangeEventArgs(Region selectedRegion)
	{
		this.SelectedRegion = selectedRegion;
	}
}
