/// <summary>
/// State entered when authentication fails; its own code posts no further state change.
/// </summary>
public class GameClientState_AuthenticationFailed : GameClientState
{
	public GameClientState_AuthenticationFailed(GameClient gameClient) : base(gameClient)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
	}
}
