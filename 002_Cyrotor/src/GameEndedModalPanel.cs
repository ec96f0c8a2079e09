/*
 * Opened by the game-ended notification (Show gets the notification). It tells the active player
 * whether he won, lists each major empire with the victory conditions it met, and offers to go on
 * (the client is told the game-ending conditions were dealt with) or to quit to the main menu.
 */
using System.Collections;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using UnityEngine;

/// <summary>
/// Modal box shown at the end of the game.
/// </summary>
public class GameEndedModalPanel : GuiPlayerControllerModalPanel
{
	public AgePrimitiveLabel TitleLabel;
	public AgeTransform EmpiresTable;
	public Transform EmpireLinePrefab;

	private GuiNotificationGameEnded notification;

	public override void RefreshContent()
	{
		base.RefreshContent();
		EmpireInfo[] empireInfos = (this.notification != null && this.notification.EmpireInfo != null) ? this.notification.EmpireInfo : new EmpireInfo[0];
		bool victory = base.Empire != null && base.Empire.Index < empireInfos.Length && empireInfos[base.Empire.Index].VictoryConditions.Length > 0;
		this.TitleLabel.Text = AgeLocalizer.Instance.LocalizeString(victory ? "%GameEndedVictoryTitle" : "%GameEndedDefeatTitle");
		this.EmpiresTable.ReserveChildren(empireInfos.Length, this.EmpireLinePrefab, "Empire");
		this.EmpiresTable.RefreshChildrenArray<EmpireInfo>(empireInfos, this.RefreshEmpireLine, true, true);
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.notification = (parameters.Length > 0) ? (parameters[0] as GuiNotificationGameEnded) : null;
		this.RefreshContent();
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.notification = null;
		yield return base.OnHide(instant);
	}

	private void RefreshEmpireLine(AgeTransform tableItem, EmpireInfo empireInfo, int index)
	{
		global::Game game = Services.GetService<IGameService>().Game as global::Game;
		string text = (game != null && index < game.Empires.Length) ? game.Empires[index].LocalizedName : index.ToString();
		for (int i = 0; i < empireInfo.VictoryConditions.Length; i++)
		{
			text += ((i == 0) ? ": " : ", ") + AgeLocalizer.Instance.LocalizeString("%" + empireInfo.VictoryConditions[i].Name + "Title");
		}
		tableItem.GetComponent<AgePrimitiveLabel>().Text = text;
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
