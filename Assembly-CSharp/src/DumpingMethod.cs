/// <summary>
/// How a client describes its game state at the end of a turn for the server's synchronisation check.
/// </summary>
public enum DumpingMethod : byte
{
	Checksum,
	Json
}
