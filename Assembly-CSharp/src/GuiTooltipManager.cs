/*
 * Gives cursor tooltips the anchor transform and anchor mode that the game world screen supplies.
 * The screen is looked up when the GUI scene loads and is released when it unloads, so the two
 * getters only work between those events.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GuiTooltipManager : Cyrotor.Unity.Gui.GuiTooltipManager, IGuiTooltipService
{
	private GameWorldScreen gameWorldScreen;

	/// <summary>
	/// Dereferences the cached screen, so it must not be called before the GUI scene loads or after
	/// it unloads.
	/// </summary>
	public AgeTransform GetCursorTooltipAnchor()
	{
		return this.gameWorldScreen.GetTooltipAnchor();
	}

	public AgeTooltipAnchorMode GetCursorTooltipAnchorMode()
	{
		return this.gameWorldScreen.GetTooltipAnchorMode();
	}

	protected override void OnGuiSceneLoaded()
	{
		base.OnGuiSceneLoaded();
		this.gameWorldScreen = base.GuiService.GetGuiPanel<GameWorldScreen>();
	}

	protected override void OnGuiSceneUnloaded()
	{
		base.OnGuiSceneUnloaded();
		this.gameWorldScreen = null;
	}
}
