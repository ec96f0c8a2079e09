/// <summary>
/// Update step tied to a game state type, taking the game interface.
/// </summary>
public interface IGameStateUpdatable<T> where T : GameState
{
    void Update(GameInterface gameInterface);
}
