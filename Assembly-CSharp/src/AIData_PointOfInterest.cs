/*
 * Adds a turn number for the last failed search to per-entity AI data.
 */
using Cyrotor.Xml;
using System.Runtime.CompilerServices;

public class AIData_PointOfInterest : AIData_GameEntity
{
	public AIData_PointOfInterest()
	{
	}

	public int LastTurnFailedSearch { get; set; }
}
