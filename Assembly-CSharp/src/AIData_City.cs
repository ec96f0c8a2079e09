/*
 * AI data for a city, exposing its entity as a City and holding a commander mission.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public class AIData_City : AIData_GameEntity
{
    public City City
    {
        get { return GameEntity as City; }
    }

    public AICommanderMission CommanderMission { get; set; }
}
