/*
 * Records a district moving from one level to another, along with its city.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventDistrictLevelUp : GameEvent
{
	public static StaticString Name = "EventDistrictLevelUp";

	public District District { get; private set; }

	public int NewLevel { get; private set; }

	public int OldLevel { get; private set; }

	public City City { get; private set; }

  /// <summary>
  /// The empire is taken from district.Empire by a cast, so a null district throws before the base
  /// constructor runs.
  /// </summary>
  public EventDistrictLevelUp(District district, int oldLevel, int newLevel, City city) : base((Cyrotor.Unity.Game.Empire)district.Empire, Name)
  {
		District = district;
		NewLevel = newLevel;
		OldLevel = oldLevel;
		City = city;
	}
}
