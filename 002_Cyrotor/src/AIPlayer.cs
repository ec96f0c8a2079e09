/// <summary>
/// Declaration only, for the AI issue: the base of the AI players, with their states.
/// </summary>
public abstract class AIPlayer
{
	public enum PlayerState
	{
		NotLoaded,
		Silent,
		Active,
		Dead
	}
}
