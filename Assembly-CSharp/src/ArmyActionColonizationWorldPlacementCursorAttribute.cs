/*
 * Links the colonization army action to its world placement cursor type.
 */
using System;
using Cyrotor.Unity.Game;

public class ArmyActionColonizationWorldPlacementCursorAttribute : WorldPlacementCursorAttribute
{
	public override Type Type
	{
		get
		{
			return typeof(ArmyActionColonizationWorldPlacementCursor);
		}
	}
}
