/// <summary>
/// Base for quest-driven commander missions: SetParameters stores a QuestArmyObjective and an Army,
/// Initialize resets the objective to the shared Invalid instance, and Initializing moves to
/// Running with NeedTick only when a subclass's TryComputeArmyMissionParameter succeeds.
/// </summary>
public class AICommanderMissionQuest : AICommanderMission
{
	protected QuestArmyObjective objective;

	public override void Initialize(AICommander commander)
	{
		base.Initialize(commander);
		base.State = TickableState.NeedTick;
		this.objective = QuestArmyObjective.Invalid;
	}

	public override void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
	{
		base.SetParameters(missionDefinition, parameters);
		this.objective = (parameters[0] as QuestArmyObjective);
		base.SetArmy(parameters[1] as Army);
	}

	public override void Release()
	{
		base.Release();
		this.objective = null;
	}

	protected override void Initializing()
	{
		if (this.AIDataArmyGUID.IsValid)
		{
			if (this.TryComputeArmyMissionParameter())
			{
				base.Completion = AICommanderMission.AICommanderMissionCompletion.Running;
				base.State = TickableState.NeedTick;
				return;
			}
		}
		else
		{
			base.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
		}
		// Also reached when parameter computation fails; in that case Completion is left
		// unchanged.
		base.State = TickableState.Optional;
	}
}
