/*
 * The mission of a colonization commander: a settler army of the empire that no other mission holds
 * goes to the first of the commander's positions (in order of preference) and founds a city there
 * ("ColonizeAt": it moves, then executes the colonization army action). The positions are read from
 * the commander, which saves them.
 */
using System.Collections.Generic;
using System.Linq;
using Cyrotor;

/// <summary>
/// Settles the region of a colonization commander with a settler army of the empire.
/// </summary>
public class AICommanderMission_ColonizationDefault : AICommanderMission
{
	private Ticket transferTicket;

	/// <summary>
	/// Without an army, the mission takes a free army of the empire that holds a settler; failing that, it moves a settler
	/// of a city's garrison out into a new army (through the AI player controller), which it takes once it stands.
	/// </summary>
	protected override bool TryGetArmyData()
	{
		if (!this.AIDataArmyGUID.IsValid && base.Commander != null)
		{
			foreach (Army army in base.Commander.Empire.GetAgency<DepartmentOfDefense>().Armies)
			{
				AIData_Army aiData = this.aiDataRepository.GetAIData<AIData_Army>(army.GUID);
				if (aiData != null && aiData.CommanderMission == null && army.Units.Any((Unit unit) => unit.CheckUnitAbility(UnitAbility.ReadonlyColonize)))
				{
					base.SetArmy(army);
					break;
				}
			}
		}
		if (!this.AIDataArmyGUID.IsValid && base.Commander != null && (this.transferTicket == null || this.transferTicket.Raised))
		{
			foreach (City city in base.Commander.Empire.GetAgency<DepartmentOfTheInterior>().Cities)
			{
				Unit settler = city.StandardUnits.FirstOrDefault((Unit unit) => unit.CheckUnitAbility(UnitAbility.ReadonlyColonize));
				WorldPosition position = city.Districts.Select((District district) => district.WorldPosition).Where((WorldPosition match) => DepartmentOfDefense.CheckWhetherTargetPositionIsValidForUseAsArmySpawnLocation(match, PathfindingMovementCapacity.Ground)).DefaultIfEmpty(WorldPosition.Invalid).First();
				if (settler != null && position.IsValid)
				{
					base.Commander.Empire.PlayerControllers.AI.PostOrder(new OrderTransferGarrisonToNewArmy(base.Commander.Empire.Index, city.GUID, new GameEntityGUID[] { settler.GUID }, position, StaticString.Empty, false), out this.transferTicket, null);
					break;
				}
			}
		}
		return base.TryGetArmyData();
	}

	protected override bool TryComputeArmyMissionParameter()
	{
		WorldPosition[] positions = ((AICommander_Colonization)base.Commander).ListOfPosition;
		if (positions == null || positions.Length == 0)
		{
			base.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
			return false;
		}
		return base.TryCreateArmyMission(this.AIDataArmyGUID, "ColonizeAt", new List<object> { positions[0] });
	}
}
