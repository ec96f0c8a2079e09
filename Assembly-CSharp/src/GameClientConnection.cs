/*
 * Connection record for one remote client: flags, connection state, the reported client state
 * name, the remote Steam ID and the last acknowledged order serial.
 */
using Cyrotor.Interop.Steamworks;
using UnityEngine;

public class GameClientConnection
{
	public GameClientConnection()
	{
	}

	public GameClientConnectionFlags GameClientConnectionFlags { get; set; }

	public GameClientConnectionState GameClientConnectionState { get; set; }

	public string GameClientState { get; set; }

	public SteamID SteamIDRemote { get; set; }

	public ulong LastAcknowledgedOrderSerial { get; set; }

	/// <summary>
	/// Lets a connection be passed wherever a SteamID is expected; a null connection throws here.
	/// </summary>
	public static implicit operator SteamID(GameClientConnection x)
	{
		return x.SteamIDRemote;
	}
}
