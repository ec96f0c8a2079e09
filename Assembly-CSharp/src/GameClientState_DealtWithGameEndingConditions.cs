/*
 * Marks that game-ending conditions were handled; Begin only runs the base logic and posts no
 * change.
 */
using Cyrotor;
using Cyrotor.Diagnostics;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class GameClientState_DealtWithGameEndingConditions : GameClientState
{
	public GameClientState_DealtWithGameEndingConditions(GameClient gameClient) : base(gameClient)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
	}
}
