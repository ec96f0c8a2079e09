/// <summary>
/// Error codes that behaviour-tree nodes put into AIBehaviorTree.ErrorCode, where the army mission
/// reads them back as an AIArmyMission.AIArmyMissionErrorCode.
/// </summary>
public static class AIDebugErrorCode
{
	/// <summary>
	/// The army cannot heal where it stands: the mission must send it to a healing place.
	/// </summary>
	public const int NoPositionForHealing = (int)AIArmyMission.AIArmyMissionErrorCode.WaitForHeal;

	/// <summary>
	/// The army heals where it stands but is not healed enough yet.
	/// </summary>
	public const int InvalidState = (int)AIArmyMission.AIArmyMissionErrorCode.InvalidState;
}
