/*
 * Handles a lost connection. Begin reads an optional state, reason and error code from its
 * parameters, chooses between returning to the lobby or to the main menu, and may show a modal
 * error panel. Run waits until acknowledged is true, which happens either through the panel's OK
 * callback or at once when no MessagePanel exists. It then performs the redirection a single time.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;

public class GameClientState_DisconnectedFromServer : GameClientState
{
	public GameClientState_DisconnectedFromServer(GameClient gameClient) : base(gameClient)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);

		// Cleared on every entry so an acknowledgement from an earlier disconnection cannot
		// trigger the redirection.
		this.acknowledged = false;
		
		string disconnectionInfo = String.Empty;
		int errorCode = 0;
		GameDisconnectionReason gameDisconnectionReason = GameDisconnectionReason.Default;
		
		// Parameters are read only when exactly three are given, in the order state, reason, error
		// code, each unboxed as an int. Otherwise the reason stays Default and the code stays 0.
		if (parameters.Length == 3)
		{
			GameClientConnectionState gameClientConnectionState = (GameClientConnectionState)(int)parameters[0];
			disconnectionInfo = string.Concat(new object[]
			{
				"state=",
				gameClientConnectionState.ToString()
			});
			gameDisconnectionReason = (GameDisconnectionReason)(int)parameters[1];
			disconnectionInfo = string.Concat(new object[]
			{
				disconnectionInfo,
				",reason=",
				gameDisconnectionReason
			});
			errorCode = (int)parameters[2];
			disconnectionInfo = string.Concat(new object[]
			{
				disconnectionInfo,
				",errcode=",
				errorCode
			});
		}
		
		switch (gameDisconnectionReason)
		{
			case GameDisconnectionReason.Default:
			case GameDisconnectionReason.ClientLeft:
				this.guiRedirection = GameClientState_DisconnectedFromServer.GuiRedirection.MainMenu;
				this.acknowledged = true;
				break;

			case GameDisconnectionReason.HostLeft:
			case GameDisconnectionReason.P2PFailure:
				this.guiRedirection = GameClientState_DisconnectedFromServer.GuiRedirection.Lobby;
				if (MessagePanel.Instance != null)
				{
					this.acknowledged = false;
					// The reason and code are shown in hex with at least two digits, so a code of
					// 26 appears as 0x1a.
					MessagePanel.Instance.Show(string.Format("Disconnected from server ({0}:0x{1:x2},0x{2:x2}).\nReturn to lobby.", new object[]
					{
						gameDisconnectionReason,
						(int)gameDisconnectionReason,
						errorCode
					}), "Error", MessagePanelButtons.Ok, new MessagePanel.EventHandler(this.DisconnectionNotified), MessagePanelType.IMPORTANT, new MessagePanelButton[0]);
				}
				else
				{
					// With no panel to confirm, the redirection is allowed on the next Run.
					this.acknowledged = true;
				}
				break;

			case GameDisconnectionReason.SteamFailure:
			case GameDisconnectionReason.SteamServerFailure:
			case GameDisconnectionReason.AuthFailure:
			case GameDisconnectionReason._Debug:
				this.guiRedirection = GameClientState_DisconnectedFromServer.GuiRedirection.MainMenu;
				if (MessagePanel.Instance != null)
				{
					this.acknowledged = false;
					MessagePanel.Instance.Show(string.Format("Disconnected from server ({0}:0x{1:x2},0x{2:x2}).\nReturn to main menu.", new object[]
					{
						gameDisconnectionReason,
						(int)gameDisconnectionReason,
						errorCode
					}), "Error", MessagePanelButtons.Ok, new MessagePanel.EventHandler(this.DisconnectionNotified), MessagePanelType.IMPORTANT, new MessagePanelButton[0]);
				}
				else
				{
					this.acknowledged = true;
				}
				break;

			default:
				throw new ArgumentOutOfRangeException();
		}
	}

	private enum GuiRedirection
	{
		MainMenu,
		Lobby
	}
	
	private bool acknowledged;
	private GuiRedirection guiRedirection;
	
	public override void Run()
	{
		base.Run();
		if (!this.acknowledged)
		{
			return;
		}
		// Reset before redirecting so the redirection runs once per acknowledgement.
		this.acknowledged = false;
		GuiRedirection guiRedirection = this.guiRedirection;
		if (guiRedirection != GuiRedirection.MainMenu)
		{
			if (guiRedirection != GuiRedirection.Lobby)
			{
				throw new ArgumentOutOfRangeException();
			}
			// The lobby case only sets Session.ReturnToLobby; the main-menu case instead posts
			// RuntimeState_OutGame to the runtime state machine.
			this.GameClient.Session.ReturnToLobby = true;
		}
		else
		{
			Cyrotor.Unity.Runtime.IRuntimeService service = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Runtime.IRuntimeService>();
			service.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame), new object[0]);
		}
	}

	private void DisconnectionNotified(object sender, MessagePanelResultEventArgs e)
	{
		this.acknowledged = true;
	}
}
