/*
 * Client chat message identified only by the Chat ID, adding no fields.
 */
#region Using Directives
using Cyrotor.Unity.Messaging;
#endregion

public class GameClientChatMessage : GameClientMessage {
    public GameClientChatMessage()
        : base(GameClientMessageID.Chat) {

    }
}
