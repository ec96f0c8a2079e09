/*
 * Server state that brings up the Steam game server before the launch. In single-player it skips
 * Steam, reports the server as created and moves straight to GameServerState_LaunchGame. Otherwise
 * it subscribes to the Steam server service events, initializes and logs on the Steam game server,
 * and waits. The connected callback attaches the server to the session lobby and sets connected,
 * which Run turns into the move to LaunchGame. End removes the event handlers only when bond shows
 * they were added.
 */
using System;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Steam;

public class GameServerState_InitializeServer : GameServerState
{
	private ISteamServerService serversService;

	private SteamGameServer steamGameServer;

	/// <summary>
	/// Set by the single-player path or by the connected callback; Run checks it on each call.
	/// </summary>
	private bool connected;

	/// <summary>
	/// True while the three event handlers are subscribed, so End unsubscribes only what
	/// InitializeServer added.
	/// </summary>
	private bool bond;

	public GameServerState_InitializeServer(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.connected = false;
		if (base.GameServer.Session.SessionMode == SessionMode.SinglePlayer)
		{
			base.GameServer.OnSteamGameServerCreated();
			base.GameServer.PostStateChange(typeof(GameServerState_LaunchGame), new object[0]);
			this.connected = true;
		}
		else
		{
			this.InitializeServer();
		}
	}

	public override void End(bool abort)
	{
		base.End(abort);
		if (this.bond)
		{
			this.serversService.ServerSteamServersConnected -= this.ISteamServerService_SteamServersConnected;
			this.serversService.ServerSteamServerConnectFailure -= this.ISteamServerService_SteamServerConnectFailure;
			this.serversService.ServerSteamServersDisconnected -= this.ISteamServerService_SteamServersDisconnected;
			this.bond = false;
		}
	}

	public override void Run()
	{
		base.Run();
		if (this.connected)
		{
			base.GameServer.PostStateChange(typeof(GameServerState_LaunchGame), new object[0]);
		}
	}

	private void InitializeServer()
	{
		// An existing Steam game server is disconnected first, before Init runs again.
		if (SteamAPI.SteamGameServer != null)
		{
			base.GameServer.Disconnect();
		}
		this.serversService = Cyrotor.Unity.Framework.Services.GetService<ISteamServerService>();
		this.serversService.ServerSteamServersConnected += this.ISteamServerService_SteamServersConnected;
		this.serversService.ServerSteamServerConnectFailure += this.ISteamServerService_SteamServerConnectFailure;
		this.serversService.ServerSteamServersDisconnected += this.ISteamServerService_SteamServersDisconnected;
		// Set before Init is called, so End still removes the handlers when Init fails.
		this.bond = true;
		EServerMode eServerMode = EServerMode.eServerModeAuthenticationAndSecure;
		if (!SteamGameServer.Init(0u, Runtime.SteamPort, Runtime.GamePort, Runtime.QueryPort, eServerMode, Runtime.Version))
		{
			// On a failed Init the server is shut down and connected stays false, so Run does not
			// post the launch through this path.
			SteamGameServer.Shutdown();
		}
		else
		{
			this.steamGameServer = SteamAPI.SteamGameServer;
			this.steamGameServer.SetProduct(Cyrotor.Unity.Framework.Application.Name);
			this.steamGameServer.SetModDir(Runtime.ModDir);
			// Heartbeats are enabled only when the game server is public.
			this.steamGameServer.EnableHeartbeats(base.GameServer.IsPublic);
			this.steamGameServer.LogOnAnonymous();
		}
	}

	private void ISteamServerService_SteamServersConnected(object sender, SteamServersConnectedEventArgs e)
	{
		ISteamMatchMakingService service = Cyrotor.Unity.Framework.Services.GetService<ISteamMatchMakingService>();
		// Attaches this server's Steam ID to the session lobby, passing zero for the IP and port
		// arguments.
		service.SteamMatchMaking.SetLobbyGameServer(base.GameServer.Session.SteamIDLobby, 0u, 0, this.steamGameServer.SteamID);
		base.GameServer.OnSteamGameServerCreated();
		this.connected = true;
	}

	private void ISteamServerService_SteamServerConnectFailure(object sender, SteamServerConnectFailureEventArgs e)
	{
	}

	private void ISteamServerService_SteamServersDisconnected(object sender, SteamServersDisconnectedEventArgs e)
	{
	}
}
