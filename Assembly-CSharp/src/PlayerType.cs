/// <summary>
/// Whether a player is AI or human, with Unset as the zero default.
/// </summary>
public enum PlayerType
{
	Unset,
	AI,
	Human
}
