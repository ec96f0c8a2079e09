/*
 * Announces an eliminated empire as a plain event that is not scoped to a receiving empire; the
 * eliminated empire is carried as the payload.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;


public class EventEmpireEliminated : Event
{
	public static StaticString Name = "EventEmpireEliminated";

	public Cyrotor.Unity.Game.Empire EliminatedEmpire { get; private set; }

	public EventEmpireEliminated(Cyrotor.Unity.Game.Empire eliminatedEmpire) : base(Name)
	{
		EliminatedEmpire = eliminatedEmpire;
	}
}
