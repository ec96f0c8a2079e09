/// <summary>
/// A player's state, with Unset as the zero default.
/// </summary>
public enum PlayerState
{
	Unset,
	Ready,
	Playing,
	InEncounter
}
