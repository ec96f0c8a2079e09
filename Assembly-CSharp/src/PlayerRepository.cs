using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;

/// <summary>
/// The game's players, one per major empire, made from the session's lobby slots "Empire{i}" (a slot that starts
/// with "AI" is an AI player; a human slot names its user's Steam ID); the server and clients keep their client
/// states and diagnostics up to date.
/// </summary>
public class PlayerRepository : IPlayerRepositoryService
{
	private readonly List<Player> players = new List<Player>();

	public int Count
	{
		get
		{
			return this.players.Count;
		}
	}

	/// <summary>
	/// The repository the game holds, made from the session's lobby and registered in the game's services the first
	/// time.
	/// </summary>
	public static PlayerRepository GetOrCreate(Game game, Session session)
	{
		PlayerRepository playerRepository = game.GetService<IPlayerRepositoryService>() as PlayerRepository;
		if (playerRepository != null)
		{
			return playerRepository;
		}
		playerRepository = new PlayerRepository();
		SteamID steamIDUser = SteamAPI.IsSteamRunning ? SteamAPI.SteamUser.SteamID : SteamID.Zero;
		for (int i = 0; i < game.Empires.Length; i++)
		{
			MajorEmpire majorEmpire = game.Empires[i] as MajorEmpire;
			if (majorEmpire == null)
			{
				break;
			}
			string slot = session.GetLobbyData<string>(string.Format("Empire{0}", i), null) ?? string.Empty;
			Player player = new Player(majorEmpire);
			player.Type = (slot.StartsWith("AI") ? PlayerType.AI : PlayerType.Human);
			player.LocalizedName = (string)majorEmpire.Name;
			player.SteamID = SteamID.Zero;
			if (player.Type == PlayerType.Human)
			{
				player.SteamID = (i == PlayerRepository.GetLocalEmpireIndex(game, session, steamIDUser)) ? steamIDUser : PlayerRepository.ParseSteamID(slot);
				player.Location = ((player.SteamID == steamIDUser) ? PlayerLocation.Local : PlayerLocation.Remote);
			}
			else
			{
				player.Location = (session.IsHosting ? PlayerLocation.Local : PlayerLocation.Remote);
			}
			playerRepository.Register(player);
		}
		game.Services.AddService<IPlayerRepositoryService>(playerRepository);
		return playerRepository;
	}

	/// <summary>
	/// The index of the empire the user plays: the human slot that names the user, else (single-player) the first
	/// human slot, else empire 0.
	/// </summary>
	public static int GetLocalEmpireIndex(Game game, Session session, SteamID steamIDUser)
	{
		int firstHuman = -1;
		for (int i = 0; i < game.Empires.Length; i++)
		{
			string slot = session.GetLobbyData<string>(string.Format("Empire{0}", i), null);
			if (string.IsNullOrEmpty(slot) || slot.StartsWith("AI"))
			{
				continue;
			}
			if (PlayerRepository.ParseSteamID(slot) == steamIDUser)
			{
				return i;
			}
			if (firstHuman < 0)
			{
				firstHuman = i;
			}
		}
		return (firstHuman < 0) ? 0 : firstHuman;
	}

	public IEnumerator<Player> GetEnumerator()
	{
		return this.players.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.players.GetEnumerator();
	}

	public Player GetPlayerBySteamID(SteamID steamIDUser)
	{
		return this.players.Find((Player match) => match.SteamID == steamIDUser);
	}

	public Player[] GetPlayersByEmpireIndex(int empireIndex)
	{
		return this.players.FindAll((Player match) => match.Empire != null && match.Empire.Index == empireIndex).ToArray();
	}

	public void Register(Player player)
	{
		if (!this.players.Contains(player))
		{
			this.players.Add(player);
		}
	}

	public void Unregister(Player player)
	{
		this.players.Remove(player);
	}

	/// <summary>
	/// Records the client state a user reports, and derives its player's state from it.
	/// </summary>
	public void UpdateGameClientState(SteamID steamIDUser, string assemblyQualifiedName)
	{
		foreach (Player player in this.players)
		{
			if (player.Type == PlayerType.Human && player.SteamID == steamIDUser)
			{
				Type type = Type.GetType(assemblyQualifiedName ?? string.Empty);
				player.GameClientState = (type == null) ? assemblyQualifiedName : type.Name;
				Player reference = player;
				PlayerHelper.ComputePlayerState(ref reference);
			}
		}
	}

	/// <summary>
	/// Records a user's diagnostics for a turn, and compares it with the reference user's (the host's): the players'
	/// synchronisation states change, and the synchronisation service tells its listeners.
	/// </summary>
	public void UpdateGameDiagnosticsInfo(SteamID steamIDUser, SteamID steamIDReference, GameDiagnosticsInfo gameDiagnosticsInfo)
	{
		Player reference = this.GetPlayerBySteamID(steamIDReference);
		foreach (Player player in this.players)
		{
			if (player.Type != PlayerType.Human || player.SteamID != steamIDUser)
			{
				continue;
			}
			player.GameDiagnosticsInfo = gameDiagnosticsInfo;
			SynchronizationState synchronizationState = SynchronizationState.Synchronized;
			if (reference == null || reference.GameDiagnosticsInfo.Checksum == null)
			{
				synchronizationState = SynchronizationState.PlayerMismatch;
			}
			else if (reference.GameDiagnosticsInfo.Turn != gameDiagnosticsInfo.Turn)
			{
				synchronizationState = SynchronizationState.TurnMismatch;
			}
			else if (reference.GameDiagnosticsInfo.DumpingMethod != gameDiagnosticsInfo.DumpingMethod)
			{
				synchronizationState = SynchronizationState.MethodMismatch;
			}
			else if (reference.GameDiagnosticsInfo.Checksum != gameDiagnosticsInfo.Checksum)
			{
				synchronizationState = SynchronizationState.ChecksumMismatch;
			}
			player.SynchronizationState = synchronizationState;
			ISynchronizationService synchronizationService = Services.GetService<ISynchronizationService>();
			if (synchronizationService != null)
			{
				synchronizationService.NotifySynchronizationStateChanged(player, new SynchronizationStateChangedArgs(synchronizationState));
			}
		}
	}

	private static SteamID ParseSteamID(string slot)
	{
		ulong value;
		int start = slot.IndexOf(':');
		if (ulong.TryParse((start < 0) ? slot : slot.Substring(start + 1), out value))
		{
			return new SteamID(value);
		}
		return SteamID.Zero;
	}
}
