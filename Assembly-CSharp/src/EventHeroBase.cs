/*
 * Shared base for hero events: subclasses supply the event name, and only the unit's GUID is kept,
 * after a null unit is rejected.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;


public class EventHeroBase : GameEvent
{
	public GameEntityGUID GameEntityGUID { get; private set; }

	public EventHeroBase(Cyrotor.Unity.Game.Empire empire, Unit unit, StaticString name) : base(empire, name)
	{
		if (unit == null)
		{
			throw new ArgumentNullException("unit");
		}
		GameEntityGUID = unit.GUID;
	}
}
