/*
 * Client state that, when begun, sends its own concrete type to the server. It then notifies the
 * end-turn service of the change if that service also implements IEndTurnControl.
 */
#region Using Directives
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
#endregion

public class GameClientState : GameState {
    public GameClientState(GameClient gameClient) {
        this.GameClient = gameClient;
    }

    ~GameClientState() {
        this.GameClient = null;
    }

    public bool CanSendOrder { get; protected set; }

    protected GameClient GameClient { get; private set; }

    protected Session Session {
        get { return this.GameClient.Session; }
    }

    public override void Begin(params object[] parameters) {
        base.Begin(parameters);
        // GetType yields the derived state's type, so the server learns which subclass began.
        Message message = new GameClientStateMessage(this.GetType());
        this.GameClient.SendMessageToServer(ref message);
        var service = Services.GetService<IEndTurnService>();
        if(service is IEndTurnControl) {
            (service as IEndTurnControl).NotifyOnGameClientStateChange(this);
        }
    }

}
