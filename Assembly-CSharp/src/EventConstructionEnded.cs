/*
 * Reports that a constructible element has finished, pairing it with the GUID of a context entity
 * and the receiving empire; neither argument is checked, and the name is fixed.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;


public class EventConstructionEnded : GameEvent
{
	public static StaticString Name = "EventConstructionEnded";

	public GameEntityGUID Context { get; private set; }

	public ConstructibleElement ConstructibleElement { get; private set; }

	public EventConstructionEnded(Cyrotor.Unity.Game.Empire empire, GameEntityGUID context, ConstructibleElement constructibleElement) : base(empire, Name)
	{
		Context = context;
		ConstructibleElement = constructibleElement;
	}
}
