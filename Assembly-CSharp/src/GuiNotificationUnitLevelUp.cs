/*
 * Stackable notification listing the GUIDs of units that levelled up. The constructor resolves the
 * entity repository once from the running game's services, so a game must exist when it is built.
 * AddEvent, which LoadEvent also uses, accepts an EventUnitLevelUp only when its GUID resolves to
 * a Unit. ReleaseEvent empties the list.
 */
using System;
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;

public class GuiNotificationUnitLevelUp : GuiStackableNotification
{
	private IGameEntityRepositoryService gameEntityRepositoryService;

	public GuiNotificationUnitLevelUp()
		: base()
	{
		IGameService gameService = Services.GetService<IGameService>();
		this.gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();

		base.GuiNotificationPanelType = typeof(NotificationPanelUnitLevelUp);

		IGuiNotificationSettingsService guiNotificationSettingsService = Services.GetService<IGuiNotificationSettingsService>();
		base.autoshow = guiNotificationSettingsService.AutoPopupNotificationUnitLevelUp;

		this.UnitLevelUp = new List<GameEntityGUID>();
	}

	#region AutomaticProperties
	public List<GameEntityGUID> UnitLevelUp { get; private set; }
	#endregion

	public override bool LoadEvent(Cyrotor.Unity.Event.Event notification)
	{
		return AddEvent(notification);
	}

	public override bool AddEvent(Cyrotor.Unity.Event.Event notification)
	{
		if (notification is EventUnitLevelUp)
		{
			EventUnitLevelUp eventUnitLevelUp = notification as EventUnitLevelUp;
			IGameEntity gameEntity;
			if (!this.gameEntityRepositoryService.TryGetValue(eventUnitLevelUp.UnitGuid, out gameEntity))
			{
				return false;
			}
			if (!(gameEntity is Unit))
			{
				return false;
			}
			// A repeat level-up for a unit already listed returns false and never reaches
			// base.AddEvent, so each unit appears once per stack.
			if (!this.UnitLevelUp.Contains(eventUnitLevelUp.UnitGuid))
			{
				this.UnitLevelUp.Add(eventUnitLevelUp.UnitGuid);
				return base.AddEvent(notification);
			}
		}
		return false;
	}

	public override void ReleaseEvent()
	{
		base.ReleaseEvent();

		this.UnitLevelUp.Clear();
	}
}
