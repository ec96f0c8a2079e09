/*
 * The game-ended notification's panel, opened as the other notification panels are (Show gets the
 * notification and its item). It tells the active player whether he won, lists each major empire
 * with the victory conditions it met, and offers to go on (the client is told the game-ending
 * conditions were dealt with) or to quit to the main menu.
 */
using System.Collections;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using UnityEngine;

/// <summary>
/// The game-ended notification's panel, shown at the end of the game.
/// </summary>
public class GameEndedModalPanel : NotificationPanelBase
{
	public AgeTransform EmpiresTable;
	public Transform EmpireLinePrefab;

	public override void RefreshContent()
	{
		base.RefreshContent();
		GuiNotificationGameEnded notification = this.guiNotification as GuiNotificationGameEnded;
		EmpireInfo[] empireInfos = (notification != null && notification.EmpireInfo != null) ? notification.EmpireInfo : new EmpireInfo[0];
		global::Game game = Services.GetService<IGameService>().Game as global::Game;
		PlayerController playerController = (game == null) ? null : game.Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
		int index = (playerController == null || playerController.Empire == null) ? -1 : playerController.Empire.Index;
		bool victory = index >= 0 && index < empireInfos.Length && empireInfos[index].VictoryConditions.Length > 0;
		this.Title.Text = AgeLocalizer.Instance.LocalizeString(victory ? "%GameEndedVictoryTitle" : "%GameEndedDefeatTitle");
		this.EmpiresTable.ReserveChildren(empireInfos.Length, this.EmpireLinePrefab, "Empire");
		this.EmpiresTable.RefreshChildrenArray<EmpireInfo>(empireInfos, this.RefreshEmpireLine, true, true);
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.RefreshContent();
	}

	private void RefreshEmpireLine(AgeTransform tableItem, EmpireInfo empireInfo, int index)
	{
		global::Game game = Services.GetService<IGameService>().Game as global::Game;
		string lineText = (game != null && index < game.Empires.Length) ? game.Empires[index].LocalizedName : index.ToString();
		for (int i = 0; i < empireInfo.VictoryConditions.Length; i++)
		{
			lineText += ((i == 0) ? ": " : ", ") + AgeLocalizer.Instance.LocalizeString("%" + empireInfo.VictoryConditions[i].Name + "Title");
		}
		tableItem.GetComponent<AgePrimitiveLabel>().Text = lineText;
	}

	private void OnContinueCB(GameObject obj)
	{
		base.Hide(false);
		Services.GetService<IEventService>().Notify(new EventDealtWithGameEndingConditions());
	}

	private void OnQuitCB(GameObject obj)
	{
		base.Hide(false);
		Services.GetService<IRuntimeService>().Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame), new object[0]);
	}
}
