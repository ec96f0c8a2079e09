using System;

/// <summary>
/// Names, on a constructible or an army action, the world cursor that places it.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public abstract class WorldPlacementCursorAttribute : Attribute
{
	public abstract Type Type { get; }
}
