/*
 * Starts the next turn on the client. Begin increments Game.Turn, disposes and clears every stored
 * encounter, and, outside single-player, sends the server a diagnostics message for the new turn.
 */
using System;
using Cyrotor;
using Cyrotor.Diagnostics;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Session;

public class GameClientState_Turn_Ended : GameClientState
{
	public GameClientState_Turn_Ended(GameClient gameClient) : base(gameClient)
	{
	}

	[Ancillary]
	private IEncounterRepositoryService EncounterRepositoryService { get; set; }

	~GameClientState_Turn_Ended()
	{
		this.EncounterRepositoryService = null;
	}

	public override void Begin(params object[] parameters)
	{
		// Incremented before base.Begin, so the diagnostics message carries the new number. For
		// example, when turn 5 ends, 6 is sent.
		this.GameClient.Game.Turn++;
		base.Begin(parameters);
		
		EncounterRepositoryService = this.GameClient.Game.GetService<IEncounterRepositoryService>();
		if (EncounterRepositoryService != null)
		{
			foreach (Encounter encounter in EncounterRepositoryService)
			{
				encounter.Dispose();
				// Each encounter is disposed and reported to the repository before Clear empties
				// it.
				EncounterRepositoryService.OnEncounterDisposed(encounter.GUID);
			}
			EncounterRepositoryService.Clear();
		}
		
		if (this.GameClient.Session.SessionMode != SessionMode.SinglePlayer)
		{
			IGameDiagnosticsService service = Cyrotor.Unity.Framework.Services.GetService<IGameDiagnosticsService>();
			string checksum = string.Empty;
			// Checksum mode sends a computed checksum, and Json mode sends a dump tagged
			// "TurnEnded" in the same field; any other mode throws.
			switch (GameManager.DumpingMethod)
			{
				case DumpingMethod.Checksum:
					checksum = service.ComputeChecksum();
					break;
				case DumpingMethod.Json:
					checksum = service.Dump("TurnEnded");
					break;
				default:
					throw new InvalidOperationException();
			}
			
			Message gameClientDiagnosticsInfoMessage = new GameClientDiagnosticsInfoMessage(this.GameClient.Game.Turn, GameManager.DumpingMethod, checksum);

			this.GameClient.SendMessageToServer(ref gameClientDiagnosticsInfoMessage);
		}
	}
}
