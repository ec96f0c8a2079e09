/*
 * Shows the "Turn_FinishedAndLocked" cursor on entry when a GUI service exists. Unlike
 * Turn_Finished, its constructor does not set CanSendOrder.
 */
using Cyrotor.Diagnostics;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;

public class GameClientState_Turn_FinishedAndLocked : GameClientState
{
	public GameClientState_Turn_FinishedAndLocked(GameClient gameClient) : base(gameClient)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);

		IGuiService service = Cyrotor.Unity.Framework.Services.GetService<IGuiService>();
		if (service != null)
		{
			service.ChangeCursor("Turn_FinishedAndLocked");
		}
	}
}
