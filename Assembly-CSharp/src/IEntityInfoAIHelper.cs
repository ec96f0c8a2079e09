/*
 * AI helper queries for city maturity, approval status of a city or empire, and districts to
 * interact with at a position (bool result, out list). It also gives the number of turns under
 * siege and whether a minor faction attacks an army in a region.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public interface IEntityInfoAIHelper : IService
{
    bool IsCityMature(City city);

    bool IsCityInApprovalStatus(Empire empire, City city, Cyrotor.StaticString status);

    bool IsEmpireInApprovalStatus(Empire empire, Cyrotor.StaticString status);

    bool GetListOfDistrictToInteractWith(WorldPosition position, City city, out List<GameEntityGUID> list);

    int GetNumberOfTurnInBesiege();

    bool IsMinorFactionAttackingArmy(Region region);
}
