/*
 * Client state whose Run, after the base step, updates each empire of the game and passes itself
 * typed as the concrete state T.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;

public class GameClientState<T> : GameClientState where T : GameClientState<T>
{
	public GameClientState(GameClient gameClient) : base(gameClient)
	{
	}

	public override void Run()
	{
		base.Run();
		Empire[] empires = base.GameClient.Game.Empires;
		for (int i = 0; i < empires.Length; i++)
		{
			empires[i].Update(base.GameClient, (T)((object)this));
		}
	}
}
