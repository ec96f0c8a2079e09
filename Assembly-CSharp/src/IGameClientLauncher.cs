/// <summary>
/// Launches a game client and exposes it.
/// </summary>
public interface IGameClientLauncher
{
    IGameClient GameClient { get; }

    void Launch();
}
