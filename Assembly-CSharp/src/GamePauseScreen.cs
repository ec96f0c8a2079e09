/*
 * The in-game menu opened by Escape from the world screen. Resume goes back to the world screen,
 * Options opens the options modal, and Quit asks for confirmation before leaving the game for the
 * out-game runtime state. A further cancel request resumes.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using UnityEngine;

/// <summary>
/// In-game pause menu (resume, options, quit to the main menu).
/// </summary>
public class GamePauseScreen : GuiScreen
{
	public AgeTransform ResumeButton;
	public AgeTransform OptionsButton;
	public AgeTransform QuitButton;

	public GamePauseScreen()
	{
		this.EnableCaptureBackgroundOnShow = true;
		this.EnableMenuAudioLayer = true;
	}

	public override bool HandleCancelRequest()
	{
		this.OnResumeCB(null);
		return true;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.QuitButton.Enable = true;
	}

	private void OnResumeCB(GameObject obj)
	{
		base.GuiService.GetGuiPanel<GameWorldScreen>().Show(new object[0]);
	}

	private void OnOptionsCB(GameObject obj)
	{
		base.GuiService.Show(typeof(OptionsModalPanel), new object[0]);
	}

	private void OnQuitCB(GameObject obj)
	{
		MessagePanel.Instance.Show("%ConfirmQuitGame", "%Confirmation", MessagePanelButtons.YesNo, new MessagePanel.EventHandler(this.OnQuitConfirmation), MessagePanelType.IMPORTANT, new MessagePanelButton[0]);
	}

	private void OnQuitConfirmation(object sender, MessagePanelResultEventArgs e)
	{
		if (e.Result == MessagePanelResult.Yes)
		{
			// The button is disabled so a second click cannot post a second state change.
			this.QuitButton.Enable = false;
			IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
			runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame), new object[0]);
		}
	}
}
