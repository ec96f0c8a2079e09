/// <summary>
/// Identifiers of client-sent messages in the 2000s, grouped by hundreds: connection, orders, chat,
/// download and diagnostics.
/// </summary>
public enum GameClientMessageID
{
    InitiateConnection = 2001,
    LeaveGame = 2002,
    AuthTicket = 2010,
    PostOrder = 2101,
    PostOrderResponse = 2102,
    State = 2103,
    Chat = 2201,
    DownloadGame = 2301,
    GameDiagnosticsInfo = 2901,
    DumpDownloadResponse = 2902
}
