/// <summary>
/// End-turn control that exposes the last client state, takes notifications of state changes, and
/// ends the turn.
/// </summary>
public interface IEndTurnControl
{
    GameClientState LastGameClientState { get; }

    void NotifyOnGameClientStateChange(GameClientState gameClientState);

    bool EndTurn();
}
