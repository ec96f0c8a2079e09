/// <summary>
/// Declaration only, for the battle issue: an encounter that the game server holds in its battle encounter
/// repository and updates in the main turn state.
/// </summary>
public abstract class BattleEncounter
{
	public abstract GameEntityGUID EncounterGUID { get; }

	public abstract void Update();
}
