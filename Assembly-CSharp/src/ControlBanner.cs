/*
 * The row of screen buttons at the top of the game overlay. Each toggle stands for one
 * GameScreenType (toggle i for the value i); a click shows the screen of that type, or goes back to
 * the world screen when it is already open. The screens call OnShowScreen/OnHideScreen so the
 * toggle of the open screen stays on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Overlay banner that switches between the game screens.
/// </summary>
public class ControlBanner : GuiPanel
{
	/// <summary>
	/// One toggle per GameScreenType, in enum order; a null entry has no screen.
	/// </summary>
	public AgeControlToggle[] ScreenToggles;

	private static readonly Dictionary<GameScreenType, Type> ScreenTypes = new Dictionary<GameScreenType, Type>
	{
		{ GameScreenType.Empire, typeof(GameEmpireScreen) },
		{ GameScreenType.Research, typeof(GameResearchScreen) },
		{ GameScreenType.Quest, typeof(GameQuestScreen) },
		{ GameScreenType.Diplomacy, typeof(GameDiplomacyScreen) },
		{ GameScreenType.Marketplace, typeof(GameMarketplaceScreen) },
		{ GameScreenType.Menu, typeof(GamePauseScreen) }
	};

	private GameScreenType? currentScreen;

	public void OnShowScreen(GameScreenType screenType)
	{
		this.currentScreen = screenType;
		this.RefreshToggles();
	}

	public void OnHideScreen(GameScreenType screenType)
	{
		if (this.currentScreen == screenType)
		{
			this.currentScreen = null;
		}
		this.RefreshToggles();
	}

	private void RefreshToggles()
	{
		for (int i = 0; i < this.ScreenToggles.Length; i++)
		{
			if (this.ScreenToggles[i] != null)
			{
				this.ScreenToggles[i].State = (this.currentScreen.HasValue && (int)this.currentScreen.Value == i);
				this.ScreenToggles[i].AgeTransform.Enable = ControlBanner.ScreenTypes.ContainsKey((GameScreenType)i);
			}
		}
	}

	private void OnScreenToggleCB(GameObject obj)
	{
		int index = Array.IndexOf(this.ScreenToggles, obj.GetComponent<AgeControlToggle>());
		Type screenType;
		if (index < 0 || !ControlBanner.ScreenTypes.TryGetValue((GameScreenType)index, out screenType))
		{
			return;
		}
		if (this.currentScreen == (GameScreenType)index)
		{
			base.GuiService.GetGuiPanel<GameWorldScreen>().Show(new object[0]);
			return;
		}
		base.GuiService.Show(screenType, new object[0]);
	}
}
