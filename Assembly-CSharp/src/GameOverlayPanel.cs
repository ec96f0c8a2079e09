/*
 * Showing the overlay also shows the control banner, current quest, end-turn and notification
 * panels. It shows the players sync status panel only in a hosted session that is not in single
 * mode. Hiding the overlay instantly hides all five.
 */
using System;
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Gui;

public class GameOverlayPanel : GuiPanel
{
	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		base.GuiService.Show(typeof(ControlBanner), new object[0]);
		base.GuiService.Show(typeof(CurrentQuestPanel), new object[0]);
		base.GuiService.Show(typeof(EndTurnPanel), new object[0]);
		base.GuiService.Show(typeof(NotificationListPanel), new object[0]);
		ISessionService sessionService = Services.GetService<ISessionService>();
		// The session is checked for null first, so a missing session skips the sync panel.
		if (sessionService.Session != null && sessionService.Session.IsHosting && sessionService.Session.SessionMode != SessionMode.SinglePlayer)
		{
			base.GuiService.Show(typeof(PlayersSyncStatusPanel), new object[0]);
		}
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		base.GuiService.GetGuiPanel<ControlBanner>().Hide(true);
		base.GuiService.GetGuiPanel<CurrentQuestPanel>().Hide(true);
		base.GuiService.GetGuiPanel<EndTurnPanel>().Hide(true);
		base.GuiService.GetGuiPanel<NotificationListPanel>().Hide(true);
		// The sync panel is hidden even when it was never shown.
		base.GuiService.GetGuiPanel<PlayersSyncStatusPanel>().Hide(true);
		yield return base.OnHide(instant);
		yield break;
	}
}
