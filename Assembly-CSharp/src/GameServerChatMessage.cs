/*
 * Server chat message identified only by the Chat ID, adding no fields.
 */
#region Using Directives
using Cyrotor.Unity.Messaging;
#endregion

public class GameServerChatMessage : GameServerMessage {
    public GameServerChatMessage()
        : base(GameServerMessageID.Chat) {

    }
}
