/*
 * Turn state in which CanSendOrder is set at construction, so orders can still be sent.
 */
using Cyrotor.Diagnostics;

public class GameClientState_Turn_Finished : GameClientState
{
	public GameClientState_Turn_Finished(GameClient gameClient) : base(gameClient)
	{
		this.CanSendOrder = true;
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
	}
}
