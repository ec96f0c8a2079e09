/*
 * Commander in the DefaultBehavior category bound to a single army GUID. PopulateMission creates
 * that army's first mission for the category only when the commander has no mission yet, so
 * repeated calls add nothing.
 */
using Cyrotor;
using Cyrotor.Xml;

public class AICommander_DefaultArmyController : AICommander
{
	#region Constructors and Destructors

	public AICommander_DefaultArmyController() : base(AICommanderMissionDefinition.AICommanderCategory.DefaultBehavior)
	{}
	
	public AICommander_DefaultArmyController(GameEntityGUID army) : base(AICommanderMissionDefinition.AICommanderCategory.DefaultBehavior)
	{
		this.ArmyGuid = army;
	}
	
	#endregion

	#region Properties

	public GameEntityGUID ArmyGuid {
		get; set;
	}
	#endregion
	
	#region AICommander_Generique Methods

	public override void PopulateMission()
	{
		if (this.Missions.Count > 0) {
			return;
		}

		this.PopulationFirstMissionFromCategory(this.Category.ToString(), this.ArmyGuid);
	}
	#endregion

}
