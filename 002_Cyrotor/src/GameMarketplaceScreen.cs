/*
 * The marketplace screen. The category toggles (their OnSwitchData names a category: Strategic,
 * Luxury, Booster, Unit, Hero) pick what the tradables list shows; the list reports line toggles
 * here, which enable Buy; Buy posts the buyout order for the selected offer and its quantity. The
 * sale side is the SalablePanel child, which binds itself to the active empire.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

/// <summary>
/// Screen where the player buys offers from the marketplace and sells his own stocks.
/// </summary>
public class GameMarketplaceScreen : GuiPlayerControllerScreen
{
	public AgeControlToggle[] CategoryToggles;
	public TradablesListPanel TradablesListPanel;
	public SalablePanel SalablePanel;
	public AgeTransform BuyButton;

	private Tradable selectedTradable;

	public GameMarketplaceScreen()
	{
		this.EnableCaptureBackgroundOnShow = true;
		this.EnableMenuAudioLayer = true;
	}

	public override void Bind(Empire empire)
	{
		base.Bind(empire);
		this.TradablesListPanel.Bind(empire);
	}

	public override void Unbind()
	{
		if (base.Empire != null)
		{
			this.TradablesListPanel.Unbind();
		}
		this.selectedTradable = null;
		base.Unbind();
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		this.TradablesListPanel.RefreshContent();
		this.BuyButton.Enable = (this.selectedTradable != null);
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		base.GuiService.GetGuiPanel<ControlBanner>().OnShowScreen(GameScreenType.Marketplace);
		base.GuiService.Show(typeof(EmpireBannerPanel), new object[] { EmpireBannerPanel.Full });
		if (StaticString.IsNullOrEmpty(this.TradablesListPanel.Category) && this.CategoryToggles.Length > 0)
		{
			this.SelectCategory(this.CategoryToggles[0]);
		}
		this.TradablesListPanel.Show(new object[] { base.gameObject });
		this.SalablePanel.Show(new object[0]);
		this.RefreshContent();
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.TradablesListPanel.Hide(instant);
		this.SalablePanel.Hide(instant);
		base.GuiService.GetGuiPanel<ControlBanner>().OnHideScreen(GameScreenType.Marketplace);
		yield return base.OnHide(instant);
	}

	private void SelectCategory(AgeControlToggle categoryToggle)
	{
		for (int i = 0; i < this.CategoryToggles.Length; i++)
		{
			this.CategoryToggles[i].State = (this.CategoryToggles[i] == categoryToggle);
		}
		this.selectedTradable = null;
		this.TradablesListPanel.Category = categoryToggle.OnSwitchData;
	}

	private void OnCategoryToggleCB(GameObject obj)
	{
		this.SelectCategory(obj.GetComponent<AgeControlToggle>());
		this.RefreshContent();
	}

	private void OnToggleLine(TradableLine tradableLine)
	{
		this.selectedTradable = this.TradablesListPanel.SelectedTradable;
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
