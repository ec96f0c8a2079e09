/*
 * Client download request identified only by the DownloadGame ID, with no added payload.
 */
#region Using Directives
using Cyrotor.Unity.Messaging;
#endregion

public class GameClientDownloadGameMessage : GameClientMessage {
    public GameClientDownloadGameMessage()
        : base(GameClientMessageID.DownloadGame) {
    }
}
