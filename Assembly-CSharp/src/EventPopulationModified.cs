/*
 * Reports a city's population change to an empire, keeping the old and new values as floats so
 * handlers can compute the difference; for example, 3.5 to 4 gives 0.5.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;


public class EventPopulationModified : GameEvent
{
  public static Cyrotor.StaticString Name = "EventPopulationModified";

  public City City { get; private set; }

  public float OldPopulation { get; private set; }

  public float NewPopulation { get; private set; }

  public EventPopulationModified(Cyrotor.Unity.Game.Empire empire, City city, float oldPopulation, float newPopulation) : base(empire, Name)
  {
    City = city;
    OldPopulation = oldPopulation;
    NewPopulation = newPopulation;
  }
}
