/*
 * Game event that records a City with two empire indices, the old and the new owner, stored as
 * plain ints. Nothing here ties the empire passed to the base to either index.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventSwapCity : GameEvent
{
    public EventSwapCity(Cyrotor.Unity.Game.Empire empire, City city, int oldOwnerEmpireIndex, int newOwnerEmpireIndex) : base(empire, EventSwapCity.Name)
	{
		this.City = city;
		this.OldOwnerEmpireIndex = oldOwnerEmpireIndex;
		this.NewOwnerEmpireIndex = newOwnerEmpireIndex;
	}

	public static StaticString Name = new StaticString("EventSwapCity");

	public City City { get; private set; }

	public int OldOwnerEmpireIndex { get; private set; }

	public int NewOwnerEmpireIndex { get; private set; }
}
