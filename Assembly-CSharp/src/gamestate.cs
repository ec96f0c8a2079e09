/*
 * A finite state for the game that adds no behaviour to its base.
 */
using Cyrotor.Unity.Framework;

public class GameState : Cyrotor.Unity.Framework.FiniteState
{
    public GameState()
    { }
}
