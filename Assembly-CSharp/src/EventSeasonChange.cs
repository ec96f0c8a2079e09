/*
 * Game event that carries a Season and the IsSeasonInitialization flag, both set only at
 * construction. Unlike its sibling events, this constructor takes the empire as its last
 * parameter.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventSeasonChange : GameEvent
{
    public EventSeasonChange(Season season, bool isSeasonInitialization, Empire empire) : base(empire, EventSeasonChange.Name)
	{
		this.Season = season;
		this.IsSeasonInitialization = isSeasonInitialization;
	}

	public static StaticString Name = new StaticString("EventSeasonChange");

	public Season Season { get; private set; }

	public bool IsSeasonInitialization { get; private set; }
}
