/*
 * Keeps one player's empire, identity, connection and synchronization state, and turns them into a
 * single tagged status line for diagnostics.
 */
using System;
using System.Linq;
using Cyrotor;
using Cyrotor.Interop.Steamworks;

public class Player
{
	#region Constructor

	public Player(Empire empire)
	{
		this.Empire = empire;
	}

	#endregion

	#region Properties

	public Empire Empire { get; protected set; }

	public SteamID SteamID { get; set; }

	public PlayerType Type { get; set; }

	public PlayerLocation Location { get; set; }

	public PlayerState State { get; set; }

	public string LocalizedName { get; set; }

	public string GameClientState { get; set; }

	public GameDiagnosticsInfo GameDiagnosticsInfo { get; set; }

	public SynchronizationState SynchronizationState { get; set; }

	#endregion

	#region Methods

	public override string ToString()
	{
		// Placeholder {7} puts State right after the location, ahead of client state, sync state
		// and SteamID. Missing client state or a None sync state prints a highlighted placeholder
		// instead. Empire must be non-null because its Index is read.
		return string.Format("[Empire#{0}] #00D0FF#{1}#REVERT# ({2},{3}) {7} {4} {5} {6}",
			this.Empire.Index,
			this.LocalizedName,
			this.Type,
			this.Location,
			(string.IsNullOrEmpty(this.GameClientState) ? "#FFA000#NoStateInfo#REVERT#" : this.GameClientState),
			(this.SynchronizationState == SynchronizationState.Unset ? "#FFA000#NoSyncInfo#REVERT#" : this.SynchronizationState.ToString()),
			(this.SteamID != null ? this.SteamID.ToString() : string.Empty),
			this.State);
	}

	#endregion
}
