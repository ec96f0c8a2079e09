/*
 * High-priority notification for the end of the game that always pops up, opens the game ended
 * modal panel and can never be dismissed. On load it reads one EmpireInfo per major faction from
 * the session lobby and maps each victory condition to the indices of the empires holding it. The
 * event is refused when there is no session service or no lobby data under the ReadOnlyVictory
 * key. The description picks a victory or defeat text, and the element name picks a victory or
 * defeat suffix for the active player.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;

public class GuiNotificationGameEnded : GuiNotification
{
	public EmpireInfo[] EmpireInfo { get; set; }

	public GuiNotificationGameEnded()
	{
		this.Priority = GuiNotification.GuiNotificationPriority.High;
		base.GuiNotificationPanelType = typeof(GameEndedModalPanel);
		this.autoshow = true;
	}

	public override bool CanDismiss()
	{
		return false;
	}

	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		bool isVictory = false;
		IGameService gameService = Services.GetService<IGameService>();
		IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
		// The text reads as a victory when the first victory condition of the active player's
		// empire has the ReadOnlyVictory category.
		for (int i = 0; i < this.EmpireInfo.Length; i++)
		{
			if (playerControllerRepositoryService != null && playerControllerRepositoryService.ActivePlayerController != null && i == playerControllerRepositoryService.ActivePlayerController.Empire.Index && this.EmpireInfo[i].VictoryConditions != null && this.EmpireInfo[i].VictoryConditions.Length > 0 && this.EmpireInfo[i].VictoryConditions[0].Category == VictoryCondition.ReadOnlyVictory)
			{
				isVictory = true;
			}
		}
		if (isVictory)
		{
			return AgeLocalizer.Instance.LocalizeString("%NotificationGameEndedVictoryDescription");
		}
		return AgeLocalizer.Instance.LocalizeString("%NotificationGameEndedDefeatDescription");
	}

	public override string GetGuiElementName()
	{
		IGameService gameService = Services.GetService<IGameService>();
		IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
		if (playerControllerRepositoryService != null && playerControllerRepositoryService.ActivePlayerController != null)
		{
			// The active empire's Index is used directly as an array index; LoadEvent sized the
			// array from the NumberOfMajorFactions lobby value.
			EmpireInfo empireInfo = this.EmpireInfo[playerControllerRepositoryService.ActivePlayerController.Empire.Index];
			// Any victory condition, whatever its category, selects the Victory name.
			if (empireInfo.VictoryConditions.Length > 0)
			{
				return EventGameEnded.Name + "Victory";
			}
		}
		return EventGameEnded.Name + "Defeat";
	}

	public override bool LoadEvent(global::Cyrotor.Unity.Event.Event notification)
	{
		if (notification is EventGameEnded)
		{
			ISessionService service = Services.GetService<ISessionService>();
			if (service != null)
			{
				string lobbyData = service.Session.GetLobbyData<string>(VictoryCondition.ReadOnlyVictory, null);
				if (!string.IsNullOrEmpty(lobbyData))
				{
					int majorFactionCount = service.Session.GetLobbyData<int>("NumberOfMajorFactions", 0);
					this.EmpireInfo = new global::EmpireInfo[majorFactionCount];
					for (int i = 0; i < majorFactionCount; i++)
					{
						this.EmpireInfo[i] = global::EmpireInfo.Read(service.Session, i);
					}
					// The map is cleared first so that a second load does not add indices on top
					// of the earlier map. For example, empires 0 and 2 holding condition C give
					// the entry C mapped to [0, 2].
					this.victoryConditions.Clear();
					for (int j = 0; j < this.EmpireInfo.Length; j++)
					{
						for (int k = 0; k < this.EmpireInfo[j].VictoryConditions.Length; k++)
						{
							VictoryCondition key = this.EmpireInfo[j].VictoryConditions[k];
							List<int> empireIndices;
							if (!this.victoryConditions.TryGetValue(key, out empireIndices))
							{
								empireIndices = new List<int>();
								this.victoryConditions.Add(key, empireIndices);
							}
							empireIndices.Add(j);
						}
					}
					return base.LoadEvent(notification);
				}
			}
		}
		return false;
	}

	private Dictionary<VictoryCondition, List<int>> victoryConditions = new Dictionary<VictoryCondition, List<int>>();
}
