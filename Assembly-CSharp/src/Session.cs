using System;
using System.Globalization;
using Cyrotor.Diagnostics;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;

/// <summary>
/// The game's session: it runs the lobby states (opening until the lobby is entered, synchronizing the clock,
/// opened, ready, countdown, launch), then launches the game server (on the host) and the game client, and
/// updates them each frame.
/// </summary>
public class Session : Cyrotor.Unity.Session.Session, IGameClientLauncher, IGameServerLauncher
{
	private FiniteStateMachine finiteStateMachine;

	private GameServer gameServer;

	private GameClient gameClient;

	public Session()
	{
		this.finiteStateMachine = new FiniteStateMachine();
		this.finiteStateMachine.StateChange += this.FiniteStateMachine_StateChange;
		Type[] stateTypes = new Type[]
		{
			typeof(SessionState_Opening),
			typeof(SessionState_Synchronizing),
			typeof(SessionState_Opened),
			typeof(SessionState_OpenedAndReady),
			typeof(SessionState_OpenedAndCounting),
			typeof(SessionState_OpenedAndLaunching),
			typeof(SessionState_OpenedAndLaunched),
			typeof(SessionState_ClientConnecting),
			typeof(SessionState_ClientConnected),
			typeof(SessionState_ClientDisconnected)
		};
		foreach (Type stateType in stateTypes)
		{
			this.finiteStateMachine.RegisterState(stateType, (FiniteState)Activator.CreateInstance(stateType, new object[] { this }));
		}
	}

	public FiniteState CurrentState
	{
		get
		{
			return this.finiteStateMachine.CurrentState;
		}
	}

	public IGameServer GameServer
	{
		get
		{
			return this.gameServer;
		}
	}

	public IGameClient GameClient
	{
		get
		{
			return this.gameClient;
		}
	}

	/// <summary>
	/// Set when the client lost its server in a way that lets the members meet again in the lobby: the next
	/// update releases the game client and server and goes back to the opened lobby.
	/// </summary>
	public bool ReturnToLobby { get; set; }

	public void PostStateChange(Type type, params object[] parameters)
	{
		this.finiteStateMachine.PostStateChange(type, parameters);
	}

	void IGameServerLauncher.Launch()
	{
		if (this.gameServer == null)
		{
			this.gameServer = new GameServer(this);
		}
	}

	void IGameClientLauncher.Launch()
	{
		if (this.gameClient == null)
		{
			this.gameClient = new GameClient(this);
		}
	}

	public override void Update()
	{
		base.Update();
		if (this.ReturnToLobby)
		{
			this.ReturnToLobby = false;
			this.ReleaseGame();
			this.LocalPlayerReady = false;
			this.PostStateChange(typeof(SessionState_Opened));
		}
		if (this.IsOpened && this.CurrentState is SessionState_Opening)
		{
			this.PostStateChange(typeof(SessionState_Synchronizing));
		}
		this.finiteStateMachine.Update();
		if (this.gameServer != null)
		{
			this.gameServer.Update();
		}
		if (this.gameClient != null)
		{
			this.gameClient.Update();
		}
	}

	protected override void OnSessionChange(SessionChangeEventArgs e)
	{
		base.OnSessionChange(e);
		if (e.Action == SessionChangeAction.Opening)
		{
			this.PostStateChange(typeof(SessionState_Opening));
		}
	}

	protected override void Releasing()
	{
		this.ReleaseGame();
		this.finiteStateMachine.Abort();
		this.finiteStateMachine.Clear();
		base.Releasing();
	}

	private void ReleaseGame()
	{
		if (this.gameClient != null)
		{
			this.gameClient.Dispose();
			this.gameClient = null;
		}
		if (this.gameServer != null)
		{
			this.gameServer.Dispose();
			this.gameServer = null;
		}
	}

	private void FiniteStateMachine_StateChange(object sender, FiniteStateChangeEventArgs e)
	{
		if (e.Action == FiniteStateChangeAction.Begin)
		{
			Diagnostics.Log("[Session] State: {0}.", e.State.GetType().Name);
		}
	}

	/// <summary>
	/// The lobby data "_Ready" that the host writes once every member is ready: whether the lobby is ready,
	/// and the launch time on the shared clock. Its text is "IsReady;LaunchTime".
	/// </summary>
	public class LobbyReadyState
	{
		public LobbyReadyState(bool isReady, double launchTime)
		{
			this.IsReady = isReady;
			this.LaunchTime = launchTime;
		}

		public bool IsReady { get; private set; }

		public double LaunchTime { get; private set; }

		/// <summary>
		/// Reads the text ToString writes; an empty text is a lobby that is not ready.
		/// </summary>
		public static LobbyReadyState Parse(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return new LobbyReadyState(false, 0.0);
			}
			string[] parts = text.Split(';');
			return new LobbyReadyState(bool.Parse(parts[0]), double.Parse(parts[1], CultureInfo.InvariantCulture));
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0};{1:R}", this.IsReady, this.LaunchTime);
		}
	}
}
