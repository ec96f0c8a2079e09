/*
 * The mission of a colonization commander: a settler army of the empire that no other mission holds
 * goes to the first of the commander's positions (in order of preference) and founds a city there
 * ("ColonizeAt": it moves, then executes the colonization army action). The positions are read from
 * the commander, which saves them.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Settles the region of a colonization commander with a settler army of the empire.
/// </summary>
public class AICommanderMission_ColonizationDefault : AICommanderMission
{
	/// <summary>
	/// Without an army, the mission takes a free army of the empire that holds a settler.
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
