/*
 * Immutable value grouping a turn number, a checksum string and the dumping method used.
 */
using Cyrotor.Unity.Game;

public struct GameDiagnosticsInfo
{
	public readonly int Turn;

	public readonly string Checksum;

	public readonly DumpingMethod DumpingMethod;

	public GameDiagnosticsInfo(int turn, string checksum, DumpingMethod dumpingMethod)
	{
		this.Turn = turn;
		this.Checksum = checksum;
		this.DumpingMethod = dumpingMethod;
	}
}
