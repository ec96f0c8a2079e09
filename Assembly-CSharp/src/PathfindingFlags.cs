/*
 * Bit flags that each turn off one pathfinding constraint. None keeps every constraint.
 */
using System;

[Flags]
public enum PathfindingFlags
{
	None = 0,
	IgnoreArmies = 1,
	IgnoreCities = 2,
	IgnoreClosedBorders = 4,
	IgnoreEncounterAreas = 8,
	IgnoreFogOfWar = 16,
	IgnoreZoneOfControl = 32,
	IgnorePOI = 64,
	IgnoreMovementCapacities = 128,
	IgnoreSieges = 256,
	/// <summary>
	/// Because -1 has every bit set, it includes all nine flags above.
	/// </summary>
	IgnoreAll = -1
}
