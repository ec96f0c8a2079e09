using System.Collections;
using Cyrotor.Unity.Framework;

/// <summary>
/// Declaration only, for the AI issue: the scheduler of the AI players that the game server holds in its AIScheduler
/// slot. The server leaves that slot null until the AI is written; the server states then skip the AI.
/// </summary>
public abstract class AIScheduler
{
	/// <summary>
	/// The AI's helper services; null while no AI scheduler is loaded.
	/// </summary>
	public static IServiceContainer Services { get; protected set; }

	public abstract bool Initialized { get; }

	public abstract bool IsProcessing { get; }

	public abstract void ChangeMajorEmpireAIState(MajorEmpire majorEmpire, AIPlayer.PlayerState playerState);

	public abstract bool IsMajorEmpireReady(Empire empire);

	public abstract IEnumerator LoadGame(Game game);

	public abstract void Start();

	public abstract bool TryGetMajorEmpireAIState(MajorEmpire majorEmpire, out AIPlayer.PlayerState playerState);

	/// <summary>
	/// Gets the AI entity of the minor empire that lives in a region; false when the region holds none.
	/// </summary>
	public abstract bool TryGetMinorEmpireAIEntity(Region region, out AIEntity_MinorEmpire aiEntity);
}
