/// <summary>
/// Whether a player is local or remote, with Unset as the zero default.
/// </summary>
public enum PlayerLocation
{
	Unset,
	Local,
	Remote
}
