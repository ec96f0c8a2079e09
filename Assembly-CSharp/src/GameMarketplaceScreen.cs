/*
 * The marketplace screen. The filters (one a category: Strategic, Luxury, Booster, Unit, Hero)
 * show the tradables list of their category, one a category in TradablesContainer; the shown list
 * reports line toggles here, which enable Buy; Buy posts the buyout order for the selected offer
 * and its quantity. The sale side is the SalablePanel child, which binds itself to the active empire.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

/// <summary>
/// Screen where the player buys offers from the marketplace and sells his own stocks.
/// </summary>
public class GameMarketplaceScreen : GuiPlayerControllerScreen
{
	public FilterTogglesContainer FiltersContainer;
	public FilteredSubPanelsContainer TradablesContainer;
	public SalablePanel SalablePanel;
	public AgeTransform BuyButton;

	private readonly List<StaticString> categories = new List<StaticString> { "Strategic", "Luxury", "Booster", "Unit", "Hero" };

	private Tradable selectedTradable;

	public GameMarketplaceScreen()
	{
		this.EnableCaptureBackgroundOnShow = true;
		this.EnableMenuAudioLayer = true;
	}

	public override void Bind(Empire empire)
	{
		base.Bind(empire);
		this.FiltersContainer.SetContent(this.categories, "Marketplace", base.gameObject);
		this.TradablesContainer.SetContent(this.categories, base.gameObject);
		// Each category's panel is loaded with the screen, as it lists and counts its offers while hidden too.
		this.TradablesContainer.SubPanels.ForEach((CategorySubPanel subPanel) => { subPanel.Load(); ((TradablesListPanel)subPanel).Bind(empire); });
	}

	public override void Unbind()
	{
		if (base.Empire != null)
		{
			this.TradablesContainer.SubPanels.ForEach((CategorySubPanel subPanel) => ((TradablesListPanel)subPanel).Unbind());
			this.TradablesContainer.UnsetContent();
			this.FiltersContainer.UnsetContent();
		}
		this.selectedTradable = null;
		base.Unbind();
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		// Every category is counted: one with offers shows its filter and its count, an empty one hides it.
		this.TradablesContainer.SubPanels.ForEach((CategorySubPanel subPanel) => subPanel.RefreshContent());
		this.BuyButton.Enable = (this.selectedTradable != null);
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		base.GuiService.GetGuiPanel<ControlBanner>().OnShowScreen(GameScreenType.Marketplace);
		base.GuiService.Show(typeof(EmpireBannerPanel), new object[] { EmpireBannerPanel.Full });
		if (StaticString.IsNullOrEmpty(this.FiltersContainer.SelectedCategory))
		{
			this.FiltersContainer.SelectCategory(this.categories[0]);
		}
		this.SalablePanel.Show(new object[0]);
		this.RefreshContent();
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.FiltersContainer.SelectCategory(null);
		this.SalablePanel.Hide(instant);
		base.GuiService.GetGuiPanel<ControlBanner>().OnHideScreen(GameScreenType.Marketplace);
		yield return base.OnHide(instant);
	}

	private void OnToggleFilter(FilterToggle filter)
	{
		this.selectedTradable = null;
		this.RefreshContent();
	}

	private void OnToggleLine(TradableLine tradableLine)
	{
		this.selectedTradable = tradableLine.SelectionToggle.State ? tradableLine.Tradable : null;
		this.BuyButton.Enable = (this.selectedTradable != null);
	}

	private void OnToggleLineOff()
	{
		this.selectedTradable = null;
		this.BuyButton.Enable = false;
	}

	private void OnBuyCB(GameObject obj)
	{
		if (this.selectedTradable == null)
		{
			return;
		}
		base.PlayerController.PostOrder(new OrderBuyoutTradable(base.Empire.Index, this.selectedTradable.UID, this.selectedTradable.Quantity));
		this.selectedTradable = null;
		this.BuyButton.Enable = false;
	}
}
