/// <summary>
/// Identifiers of server-sent messages in the 1000s; many share their last three digits with a
/// client message, e.g. PostOrder 1101 and 2101.
/// </summary>
public enum GameServerMessageID
{
    InitiateConnectionResponse = 1001,
    LeaveGame = 1002,
    AuthTicketResponse = 1010,
    PostOrder = 1101,
    PostOrderResponse = 1102,
    PostStateChange = 1103,
    PlayerUpdate = 1104,
    Chat = 1201,
    DownloadGameResponse = 1301,
    DownloadDumpRequest = 1901
}
