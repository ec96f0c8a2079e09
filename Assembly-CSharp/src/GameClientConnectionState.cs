/// <summary>
/// States of the client's connection to the server, covering connecting, authenticating, failures,
/// timeout and disconnection.
/// </summary>
public enum GameClientConnectionState
{
    ConnectedToServer,
    ConnectingToServer,
    ConnectionToServerHasFailed,
    ConnectionToServerHasTimedOut,
    AuthenticatingToServer,
    AuthenticatedToServer,
    AuthenticationHasFailed,
    DisconnectedFromServer
}
