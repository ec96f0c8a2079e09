/*
 * Bit flags for the movement kinds a path may use. All sets the low eight bits.
 */
using System;

[Flags]
public enum PathfindingMovementCapacity
{
	None = 0,
	Ground = 1,
	Air = 2,
	Water = 4,
	All = 255
}
