/*
 * AI data for a unit, exposing its entity as a Unit and holding a recruiter level.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public class AIData_Unit : AIData_GameEntity
{
    public Unit Unit
    {
        get { return GameEntity as Unit; }
    }

    public int LastReservedRecruiterLevel { get; set; }
}
