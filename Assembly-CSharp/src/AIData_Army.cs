/// <summary>
/// AI data for an army: the commander mission that holds the army and the army mission (behaviour tree) that the
/// mission runs on it. Army is null when the entity is not an Army.
/// </summary>
public class AIData_Army : AIData_GameEntity
{
	public Army Army
	{
		get
		{
			return this.GameEntity as Army;
		}
	}

	/// <summary>
	/// Gets or sets the army mission that the commander mission runs on the army.
	/// </summary>
	public AIArmyMission ArmyMission { get; set; }

	/// <summary>
	/// Gets the commander mission that holds the army; null while the army is free.
	/// </summary>
	public AICommanderMission CommanderMission { get; private set; }

	/// <summary>
	/// Gives the army to a mission; the army mission of the former holder is dropped.
	/// </summary>
	public void AssignCommanderMission(AICommanderMission commanderMission)
	{
		if (this.CommanderMission != commanderMission)
		{
			this.UnassignArmyMission();
		}
		this.CommanderMission = commanderMission;
	}

	/// <summary>
	/// Frees the army of its commander mission and of the army mission.
	/// </summary>
	public void UnassignCommanderMisison()
	{
		this.UnassignArmyMission();
		this.CommanderMission = null;
	}

	/// <summary>
	/// Drops the army mission; the commander mission keeps the army.
	/// </summary>
	public void UnassignArmyMission()
	{
		this.ArmyMission = null;
	}

	/// <summary>
	/// Starts the army mission over from its root, for its next run.
	/// </summary>
	public void ResetArmyMission()
	{
		if (this.ArmyMission != null)
		{
			this.ArmyMission.Reset();
		}
	}

	public override void Release()
	{
		this.UnassignCommanderMisison();
		base.Release();
	}
}
