/*
 * Ends a turn on the server. A coroutine waits for the clients, runs each empire's end-of-turn
 * passes, then hands over to GameServerState_Autosave.
 */
using System.Collections;

public class GameServerState_Turn_Ended : GameServerState
{
    #region Fields

    private Cyrotor.Coroutine coroutine;

    #endregion

    #region Constructors and Destructors

    public GameServerState_Turn_Ended(GameServer gameServer) : base(gameServer)
    {
    }

    #endregion

    #region Public Methods and Operators

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);

        this.coroutine = Cyrotor.Coroutine.StartCoroutine(this.RunAsync());
    }

    public override void Run()
    {
        base.Run();

        this.coroutine.Run();
        if (this.coroutine.IsFinished)
        {
            this.GameServer.PostStateChange(typeof(GameServerState_Autosave));
        }
    }

    #endregion

    #region Methods

    private IEnumerator RunAsync()
    {
        // First waits until every authenticated client reports GameClientState_Turn_Ended, then
        // until all have acknowledged the same order serial.
        while (!this.VerifyGameClientStateSynchronization<GameClientState_Turn_Ended>())
        {
            yield return null;
        }

        while (!VerifyGameClientOrderProcessingSynchronization())
        {
            yield return null;
        }

        for (int i = 0; i < this.GameServer.Game.Empires.Length; i ++ )
        {
            Empire empire = this.GameServer.Game.Empires[i];
            // Passes run one empire after another, and each yielded value is waited on before the
            // next empire starts.
            yield return empire.DoPasses("GameServerState_Turn_Ended");
        }

		// After four frames, the turn ends only once no orders are pending.
		yield return Cyrotor.Coroutine.WaitForNumberOfFrames(4);
		while (this.GameServer.HasPendingOrders)
        {
            yield return null;
        }
    }

    #endregion
}
