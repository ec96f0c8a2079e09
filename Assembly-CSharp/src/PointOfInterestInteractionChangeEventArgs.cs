/*
 * Event arguments carrying one integer of bits, set at construction.
 */
using System;

public class PointOfInterestInteractionChangeEventArgs : EventArgs
{
	public PointOfInterestInteractionChangeEventArgs(int bits)
	{
		this.Bits = bits;
	}

	public int Bits { get; private set; }
}
