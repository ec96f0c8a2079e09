/*
 * Base for the game server's states. On each Run it answers pending download-game requests, and
 * the generic subclass also updates every empire with the concrete state. Protected checks let a
 * state wait until all authenticated clients report one client state type or one of several types,
 * or have acknowledged the same last order serial as the server's own connection. Disconnected
 * clients are skipped by these checks, and a client in any other connection state makes them
 * return false.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Serialization;
using Cyrotor.Unity.Steam;

public class GameServerState : GameState
{
    #region Static Fields

    /// <summary>
    /// Shared by every instance. The params overload clears and refills it on each call, so it
    /// holds only the latest call's type names.
    /// </summary>
    private static readonly List<string> TypeNames = new List<string>();

    #endregion

    #region Constructors and Destructors

    public GameServerState(GameServer gameServer)
    {
        this.GameServer = gameServer;
    }

    ~GameServerState()
    {
        this.GameServer = null;
    }

    #endregion

    #region Properties

    protected GameServer GameServer { get; private set; }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// Answers, in every server state, the joining clients that asked for the game.
    /// </summary>
    public override void Run()
    {
        base.Run();
        this.RespondToDownloadGameRequests();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Sends the current save descriptor once to each authenticated client that asked for the game.
    /// With no serialization service or no descriptor yet it does nothing, so those requests wait
    /// for a later Run.
    /// </summary>
    protected void RespondToDownloadGameRequests()
    {
        var gameSerializationService = Services.GetService<IGameSerializationService>();
        if (gameSerializationService == null)
        {
            return;
        }

        if (gameSerializationService.GameSaveDescriptor == null)
        {
            return;
        }

        foreach (GameClientConnection gameClientConnection in this.GameServer.GameClientConnections.Values)
        {
            switch (gameClientConnection.GameClientConnectionState)
            {
                case GameClientConnectionState.AuthenticatedToServer:
                {
                    // Needs the received flag set and the responded flag clear. For example, a
                    // connection with only Received is answered, and one with Received|Responded
                    // is skipped.
                    if ((gameClientConnection.GameClientConnectionFlags & GameClientConnectionFlags.DownloadGameRequestReceived) != GameClientConnectionFlags.Zero && (gameClientConnection.GameClientConnectionFlags & GameClientConnectionFlags.DownloadGameRequestResponded) == GameClientConnectionFlags.Zero)
                    {
                        // The flag is set before sending, so later Runs never answer the same
                        // connection again.
                        gameClientConnection.GameClientConnectionFlags |= GameClientConnectionFlags.DownloadGameRequestResponded;
                        Message message = new GameServerDownloadGameResponseMessage(gameSerializationService.GameSaveDescriptor);
                        this.GameServer.SendMessage(ref message, gameClientConnection.SteamIDRemote);
                    }

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Returns true when every authenticated client has acknowledged the same last order serial as
    /// the connection keyed by the server's own Steam ID. Returns false when that connection is
    /// missing.
    /// </summary>
    protected bool VerifyGameClientOrderProcessingSynchronization()
    {
        GameClientConnection self;
        // The server's own user ID, cast to ulong, is the dictionary key of its client connection.
        if (!this.GameServer.GameClientConnections.TryGetValue((ulong)this.GameServer.SteamIDUser, out self))
        {
            return false;
        }

        foreach (GameClientConnection gameClientConnection in this.GameServer.GameClientConnections.Values)
        {
            switch (gameClientConnection.GameClientConnectionState)
            {
                case GameClientConnectionState.AuthenticatedToServer:
                {
                    // Example: if self is at serial 12 and a client is at 11, this returns false
                    // until that client catches up.
                    if (gameClientConnection.LastAcknowledgedOrderSerial != self.LastAcknowledgedOrderSerial)
                    {
                        return false;
                    }

                    break;
                }

                case GameClientConnectionState.DisconnectedFromServer:
                {
                    break;
                }

                // Clients that are neither authenticated nor disconnected make the check fail.
                default:
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Compares each authenticated client's reported state with the assembly-qualified name of T.
    /// An empty connection table gives true.
    /// </summary>
    protected bool VerifyGameClientStateSynchronization<T>() where T : GameClientState
    {
        string typeName = typeof(T).AssemblyQualifiedName;
        foreach (GameClientConnection gameClientConnection in this.GameServer.GameClientConnections.Values)
        {
            switch (gameClientConnection.GameClientConnectionState)
            {
                case GameClientConnectionState.AuthenticatedToServer:
                {
                    if (gameClientConnection.GameClientState != typeName)
                    {
                        return false;
                    }

                    break;
                }

                case GameClientConnectionState.DisconnectedFromServer:
                {
                    break;
                }

                default:
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// A client passes if its state matches any of the given types. With no types given, every
    /// authenticated client fails.
    /// </summary>
    protected bool VerifyGameClientStateSynchronization(params Type[] types)
    {
        TypeNames.Clear();
        for (int i = 0; i < types.Length; i++)
        {
            TypeNames.Add(types[i].AssemblyQualifiedName);
        }

        foreach (GameClientConnection gameClientConnection in this.GameServer.GameClientConnections.Values)
        {
            switch (gameClientConnection.GameClientConnectionState)
            {
                case GameClientConnectionState.AuthenticatedToServer:
                {
                    if (!TypeNames.Contains(gameClientConnection.GameClientState))
                    {
                        return false;
                    }

                    break;
                }

                case GameClientConnectionState.DisconnectedFromServer:
                {
                    break;
                }

                default:
                {
                    return false;
                }
            }
        }

        return true;
    }

    #endregion
}

/// <summary>
/// T is the concrete state class itself, so each empire's Update&lt;T&gt; receives this state with
/// its own type.
/// </summary>
public class GameServerState<T> : GameServerState where T : GameServerState<T>
{
    #region Constructors and Destructors

    public GameServerState(GameServer gameServer) : base(gameServer)
    {
    }

    #endregion

    #region Public Methods and Operators

    public override void Run()
    {
        base.Run();

        // Runs after download requests are answered, once per empire in array order.
        for (int i = 0; i < this.GameServer.Game.Empires.Length; i++)
        {
            this.GameServer.Game.Empires[i].Update<T>(this.GameServer, (T)this);
        }
    }

    #endregion
}
