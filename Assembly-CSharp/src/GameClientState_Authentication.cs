/*
 * Authenticates a connected client and routes on the result. The host goes straight to
 * GameClientState_LaunchGame, other clients go to GameClientState_DownloadGame, and a failure
 * leads to GameClientState_AuthenticationFailed. While the state is still AuthenticatingToServer,
 * Run waits.
 */
using System;
using System.Text;
using Cyrotor;
using Cyrotor.Diagnostics;

public class GameClientState_Authentication : GameClientState
{
	public GameClientState_Authentication(GameClient gameClient) : base(gameClient)
	{
	}

	/// <summary>
	/// Formats the first length bytes of ticket as lowercase two-digit hex with a dash after every
	/// fourth byte. For example, bytes 01 02 03 04 05 give "01020304-05", and exactly four bytes
	/// give "01020304-". length must not exceed ticket.Length.
	/// </summary>
	public static string TicketToString(byte[] ticket, uint length)
	{
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < (long)((ulong)length); i++)
		{
			stringBuilder.Append(string.Format("{0}{1}", ticket[i].ToString("x2"), (i + 1) % 4 == 0 ? "-" : string.Empty));
		}
		return stringBuilder.ToString();
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		Progress.SetProgress(0.3f, "Authenticating...", new object[] { "NETWORKING" });
		if (this.GameClient.GameClientConnectionState == GameClientConnectionState.ConnectedToServer)
		{
			this.GameClient.Authentify();
		}
	}

	public override void End(bool abort)
	{
		base.End(abort);
	}

	public override void Run()
	{
		base.Run();
		switch (this.GameClient.GameClientConnectionState)
		{
			default:
				throw new ArgumentOutOfRangeException();
			case GameClientConnectionState.AuthenticatingToServer:
				break;
			case GameClientConnectionState.AuthenticatedToServer:
				if (this.GameClient.Session.IsHosting)
				{
					this.GameClient.PostStateChange(typeof(GameClientState_LaunchGame), new object[] { });
					return;
				}
				this.GameClient.PostStateChange(typeof(GameClientState_DownloadGame), new object[] { });
				break;
			case GameClientConnectionState.AuthenticationHasFailed:
				this.GameClient.PostStateChange(typeof(GameClientState_AuthenticationFailed), new object[] { });
				break;
		}
	}
}
