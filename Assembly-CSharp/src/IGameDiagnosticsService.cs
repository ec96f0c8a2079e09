using Cyrotor.Unity.Framework;

/// <summary>
/// Describes the current game's state: a checksum, or a full Json dump tagged with its reason.
/// </summary>
public interface IGameDiagnosticsService : IService
{
	string ComputeChecksum();

	string Dump(string tag);
}
