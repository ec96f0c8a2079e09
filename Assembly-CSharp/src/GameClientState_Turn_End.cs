/*
 * Runs the end-of-turn passes for every empire through a coroutine that Run advances once per
 * tick. When the coroutine finishes, the client moves to GameClientState_Turn_Ended.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Diagnostics;
using Cyrotor.Unity.Framework;

public class GameClientState_Turn_End : GameClientState
{
	public GameClientState_Turn_End(GameClient gameClient) : base(gameClient)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		IGuiService service = Services.GetService<IGuiService>();
		if (service != null)
		{
			service.ChangeCursor("Turn_End");
		}
		
		this.coroutine = Coroutine.StartCoroutine(this.RunAsync(), null);
	}

	public override void Run()
	{
		base.Run();
		this.coroutine.Run();
		if (this.coroutine.IsFinished)
		{
			this.GameClient.PostStateChange(typeof(GameClientState_Turn_Ended), new object[0]);
		}
	}

	private IEnumerator RunAsync()
	{
		// Empires are handled one after another in array order, and the snapshot is taken only
		// after the last empire's passes are yielded.
		for (int index = 0; index < this.GameClient.Game.Empires.Length; index++)
		{
			yield return this.GameClient.Game.Empires[index].DoPasses("GameClientState_Turn_End");
		}
		this.GameClient.TakeSnapshot();
	}

	private Coroutine coroutine;
}
