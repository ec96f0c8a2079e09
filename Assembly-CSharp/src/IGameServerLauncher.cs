/// <summary>
/// Launches a game server and exposes it.
/// </summary>
public interface IGameServerLauncher
{
    IGameServer GameServer { get; }

    void Launch();
}
