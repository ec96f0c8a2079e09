/*
 * Main phase of a turn; CanSendOrder is set to true in the constructor so orders can be sent.
 */
using Cyrotor;
using Cyrotor.Diagnostics;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;

public class GameClientState_Turn_Main : GameClientState
{
	public GameClientState_Turn_Main(GameClient gameClient) : base(gameClient)
	{
		this.CanSendOrder = true;
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
	}
}
