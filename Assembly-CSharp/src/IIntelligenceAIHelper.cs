/*
 * AI helper service that scores the military power of minor factions, regions and cities. It
 * builds and fills army patterns, records AI beliefs per empire and entity, and lists regions to
 * explore, colonize, pacify or scout and cities to attack.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public interface IIntelligenceAIHelper : IService
{
    float EvaluateMinorFactionMaxArmyPowerInArea(Empire empire, Region region);

    /// <summary>
    /// Takes the region as an int index, unlike the Region object used for minor faction power.
    /// </summary>
    float EvaluateMaxMilitaryPowerOfRegion(Empire empire, int region);

    float EvaluateArmyPowerOfCity(Empire empire, City city);

    ArmyPattern GenerateArmyPattern(float minArmyPower, int timeInTurn, int maxUnitSlot, List<UnitPattern> unitPatternList = null);

    bool IsRemainingRegionToScout(Empire empire, Empire enemy);

    /// <summary>
    /// The pattern is filled for an empire given by index with a besieged city GUID, and
    /// recruiterLevel defaults to 0.
    /// </summary>
    void FillArmyPattern(int empireIndex, ArmyPattern armyPattern, GameEntityGUID besiegedCityGuid, int recruiterLevel = 0);

    int GetNumberOfCityDiscovered(Empire empire, Empire enemy);

    void RegisterAIBelief(int empireIndex, GameEntityGUID gameEntityGuid, AIBelief aiBelief);

    /// <summary>
    /// The Try methods return a bool and hand their list back through an out parameter. Explore and
    /// pacify lists hold region indices as ints, while colonize and scout lists hold Region
    /// objects.
    /// </summary>
    bool TryGetListOfRegionToExplore(Empire empire, float explorationRatioToReach, out List<int> listOfRegionToExplore);

    bool TryGetListOfRegionToColonize(Empire empire, float explorationRatioToReach, out List<Region> listOfRegionToColonize);

    bool TryGetListOfRegionToPacify(Empire empire, out List<int> listOfRegionToPacify);

    bool TryGetListOfRegionToScout(Empire empire, Empire enemy, float explorationRatio, out List<Region> listOfRegionToExplore);

    bool TryGetListOfRegionToScout_CHEAT(Empire empire, Empire enemy, float explorationRatio, out List<Region> listOfRegionToExplore);

    bool TryGetListOfCityToAttack(Empire empire, Empire enemy, out List<City> listOfCityToAttack);
}
