using System;

/// <summary>
/// Marks a constructible or an army action that is placed on the world map with a placement cursor, and names that
/// cursor's type; a construction of a marked constructible takes the construction mapping on the map.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public abstract class WorldPlacementCursorAttribute : Attribute
{
	public abstract Type Type { get; }
}
