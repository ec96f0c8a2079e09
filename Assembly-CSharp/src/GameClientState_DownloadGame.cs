/*
 * Downloads the saved game from the server for a joining client. Begin subscribes to incoming
 * Steam messages and sends a download request. Run resends the request while no reply has arrived,
 * and moves to GameClientState_LaunchGame once GameSerializationService.GameSaveDescriptor is set.
 * The reply handler writes the received bytes to a zip in the temp directory and asks the
 * serialization service to read the save descriptor from it. End unsubscribes the handler.
 */
using System;
using Cyrotor;
using Cyrotor.Diagnostics;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Steam;

public class GameClientState_DownloadGame : GameClientState
{
	public GameClientState_DownloadGame(GameClient gameClient) : base(gameClient)
	{
	}

	public static readonly string DownloadSaveFileName = "%DownloadSaveFileName";

	public bool DownloadGameMessageAcknowledgedByServer { get; private set; }

	public double TimeWhenLastMessageWasSentToServer { get; private set; }

	[Service]
	private IGameSerializationService GameSerializationService { get; set; }

	[Service]
	private ISteamNetworkingService SteamNetworkingService { get; set; }

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.GameSerializationService = Cyrotor.Unity.Framework.Services.GetService<IGameSerializationService>();
		this.SteamNetworkingService = Cyrotor.Unity.Framework.Services.GetService<ISteamNetworkingService>();
		this.SteamNetworkingService.MessageReceived += this.SteamNetworkingService_MessageReceived;
		// Reset before sending so Run keeps retrying until a reply arrives during this entry.
		this.DownloadGameMessageAcknowledgedByServer = false;
		this.SendDownloadGameMessageToServer();
		Progress.SetProgress(0.4f, "Waiting for game data...", new object[] { "NETWORKING" });
	}

	public override void End(bool abort)
	{
		this.GameSerializationService = null;
		if (this.SteamNetworkingService != null)
		{
			this.SteamNetworkingService.MessageReceived -= this.SteamNetworkingService_MessageReceived;
			this.SteamNetworkingService = null;
		}
		base.End(abort);
	}

	public override void Run()
	{
		base.Run();
		if (!this.DownloadGameMessageAcknowledgedByServer)
		{
			// Resends once at least 1.0 of Session.Time has passed since the last send. For
			// example, after a send at 10.0 there is no resend at 10.6, and a resend happens at
			// 11.0.
			double elapsedTime = base.Session.Time - this.TimeWhenLastMessageWasSentToServer;
			if (elapsedTime >= 1.0)
			{
				this.SendDownloadGameMessageToServer();
			}
		}
		if (this.GameSerializationService != null && this.GameSerializationService.GameSaveDescriptor != null)
		{
			this.GameClient.PostStateChange(typeof(GameClientState_LaunchGame), new object[0]);
		}
	}

	private void SendDownloadGameMessageToServer()
	{
		Message message = new GameClientDownloadGameMessage();
		this.GameClient.SendMessageToServer(ref message);
		// Recording the send time here is what spaces out the retries in Run.
		this.TimeWhenLastMessageWasSentToServer = base.Session.Time;
	}

	private void SteamNetworkingService_MessageReceived(object sender, SteamNetworkingMessageReceivedEventArgs e)
	{
		short id = e.Message.ID;
		// Only messages with ID 1301 are handled; all others are ignored.
		if (id != 1301)
		{
			return;
		}
		// Set as soon as such a message arrives, even if it is not a
		// GameServerDownloadGameResponseMessage or carries no bytes, which stops the resends.
		this.DownloadGameMessageAcknowledgedByServer = true;
			var gameServerDownloadGameResponseMessage = e.Message as GameServerDownloadGameResponseMessage;
			if (gameServerDownloadGameResponseMessage != null && gameServerDownloadGameResponseMessage.Binary != null)
			{
				string fileName = "Quicksave";
			var service = Cyrotor.Unity.Framework.Services.GetService<ILocalizationService>();
			if (service != null)
				{
					// The file name falls back to "Quicksave" when no localization service exists;
					// the ".zip" extension is added afterwards.
					fileName = (string)service.Localize(DownloadSaveFileName, fileName);
				}
				string filePath = System.IO.Path.Combine(Cyrotor.Unity.Framework.Application.TempDirectory, fileName) + ".zip";
				System.IO.File.WriteAllBytes(filePath, gameServerDownloadGameResponseMessage.Binary);
			GameSaveDescriptor gameSaveDescriptor;
			this.GameSerializationService.TryExtractGameSaveDescriptorFromFile(filePath, out gameSaveDescriptor, true);
		}
	}
}
