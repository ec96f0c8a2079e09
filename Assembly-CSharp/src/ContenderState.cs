/// <summary>
/// States of a battle contender, listed from Invalid and Setup through deployment, targeting and
/// rounds to Survived or Defeated.
/// </summary>
public enum ContenderState
{
    Invalid,
    Setup,
    ReadyForDeployment,
    Deployment,
    ReadyForBattle,
    ReadyForBattle_DeploymentFinished,
    TargetingPhaseInProgress,
    ReadyForNextPhase,
    RoundInProgress,
    ReadyForNextRound,
    Survived,
    Defeated
}
