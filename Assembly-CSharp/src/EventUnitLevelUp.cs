/*
 * Game event that keeps only the unit's GUID, not the Unit itself. The unit must be non-null,
 * since its GUID is read at once.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventUnitLevelUp : GameEvent
{
    public EventUnitLevelUp(Cyrotor.Unity.Game.Empire empire, Unit unit) : base(empire, EventUnitLevelUp.Name)
	{
		this.UnitGuid = unit.GUID;
	}

	public static StaticString Name = new StaticString("EventUnitLevelUp");

	public GameEntityGUID UnitGuid { get; private set; }
}
