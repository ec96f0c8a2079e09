/*
 * A game event telling an empire that it has entered a new technology era, carrying that era's
 * definition.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventNewEra : GameEvent
{
    public static Cyrotor.StaticString Name = "EventNewEra";

    public EventNewEra(Cyrotor.Unity.Game.Empire empire, TechnologyEraDefinition technologyEraDefinition)
        : base(empire, Name)
    {
        this.TechnologyEraDefinition = technologyEraDefinition;
    }

    public TechnologyEraDefinition TechnologyEraDefinition { get; private set; }
}
