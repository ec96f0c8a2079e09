/*
 * Drives the marketplace sell panel. The player picks one resource or booster stock from
 * sub-panels filtered into Strategic, Luxury and Booster categories, adjusts a quantity, and
 * confirms a sale that is posted as an order. The selection is held in two mutually exclusive
 * properties whose setters reset the unit price and quantity. Every quantity change goes through
 * CurrentQuantity, which relabels and calls RefreshButtons to enable controls and reprice the sell
 * button. Bind must run before the panel is shown, since OnShow reads the category list it builds.
 * A sale runs OnSellCB, a Yes/No message, OnSellTradableConfirmation, then SellResource or
 * SellBooster.
 */
using System.Collections.Generic;
using System.Text;
using Cyrotor;
using Cyrotor.Endless.Fantasy;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;

public class SalablePanel : GuiPlayerControllerPanel
{
	#region private fields
	[SerializeField]
	public Transform SalableResourceEnumeratorPrefab;
	[SerializeField]
	public Transform SalableBoosterEnumeratorPrefab;
	[SerializeField]
	public FilterTogglesContainer FiltersContainer;
	[SerializeField]
	public FilteredSubPanelsContainer SubPanelsContainer;
	[SerializeField]
	public AgePrimitiveLabel UnitPriceLabel;
	[SerializeField]
	public AgeControlButton QuantityMinusButton;
	[SerializeField]
	public AgeControlButton QuantityPlusButton;
	[SerializeField]
	public AgePrimitiveLabel QuantityLabel;
	[SerializeField]
	public AgeControlButton SellButton;
	[SerializeField]
	public AgePrimitiveLabel SellButtonPriceLabel;
	
	/// <summary>
	/// At most one of these two selections is non-null at a time, because each property setter
	/// clears the other when given a value.
	/// </summary>
	private SalableResourceStock selectedResourceStock;
	private SalableBoosterStock selectedBoosterStock;
	private List<StaticString> subCategories;
	/// <summary>
	/// Number of units to sell. Always written through the CurrentQuantity property so the label
	/// and buttons follow.
	/// </summary>
	private int currentQuantity;
	private GameMarketplaceScreen parent;
	#endregion

	#region Properties
	private SalableResourceStock SelectedResourceStock
	{
		get
		{
			return this.selectedResourceStock;
		}
		set
		{
			this.selectedResourceStock = value;
			if (this.selectedResourceStock != null)
			{
				// Clearing the booster selection first runs its null branch, which blanks the
				// price label and zeroes the quantity. The two lines after then overwrite both, so
				// swapping the order would leave the label empty. There is no loop, because the
				// booster setter only clears this selection when it is given a non-null value.
				this.SelectedBoosterStock = null;
				this.UnitPriceLabel.Text = GetFormattedPrice(this.selectedResourceStock.ResourceDefinition, 1);
				// Starts at one unit, or zero for an empty stock: a stock of 5 gives 1 and a stock
				// of 0 gives 0.
				this.CurrentQuantity = Mathf.Min(this.selectedResourceStock.Quantity, 1);
			}
			else
			{
				this.UnitPriceLabel.Text = string.Empty;
				this.CurrentQuantity = 0;
			}
		}
	}

	private SalableBoosterStock SelectedBoosterStock
	{
		get
		{
			return this.selectedBoosterStock;
		}
		set
		{
			this.selectedBoosterStock = value;
			if (this.selectedBoosterStock != null)
			{
				// Mirrors the resource setter: the other selection is cleared first so that the
				// label and quantity set below are the ones that remain.
				this.SelectedResourceStock = null;
				this.UnitPriceLabel.Text = GetFormattedPrice(this.selectedBoosterStock.BoosterDefinition, 1);
				this.CurrentQuantity = Mathf.Min(this.selectedBoosterStock.Quantity, 1);
			}
			else
			{
				this.UnitPriceLabel.Text = string.Empty;
				this.CurrentQuantity = 0;
			}
		}
	}

	private int CurrentQuantity
	{
		get
		{
			return this.currentQuantity;
		}
		set
		{
			// Only a selected resource stock caps the value: setting 7 against a stock of 5 stores
			// 5. Otherwise the value is stored as given, and RefreshButtons, run on every set,
			// disables plus and minus at the ends of the range.
			if (this.SelectedResourceStock == null)
			{
				this.currentQuantity = value;
			}
			else
			{
				this.currentQuantity = Mathf.Min(value, this.SelectedResourceStock.Quantity);
			}
			this.QuantityLabel.Text = this.currentQuantity.ToString();
			this.RefreshButtons();
		}
	}
	#endregion

	#region Methods
	public override void Bind(Empire empire)
	{
		base.Bind(empire);
		this.RetrieveSubCategories();
		// The same category list feeds both the filter toggles and the sub-panels, so each
		// category gets a matching list.
		this.FiltersContainer.SetContent(this.subCategories, "Marketplace", base.gameObject);
		this.SubPanelsContainer.SetContent(this.subCategories, base.gameObject);
		// Each sub-panel that is a SalablesListPanel is bound to the same empire as this panel.
		for (int index = 0; index < this.SubPanelsContainer.SubPanels.Count; ++index)
		{
			SalablesListPanel subPanel = this.SubPanelsContainer.SubPanels[index] as SalablesListPanel;
			if (subPanel != null)
			{
				subPanel.Bind(this.Empire); 
			}
		}
		if (base.IsVisible)
		{
			this.RefreshContent();
		}
	}

	public override void Unbind()
	{
		// Nothing was bound yet, so there are no sub-panels or categories to release.
		if (this.Empire == null)
		{
			return;
		}
		for (int index = 0; index < this.SubPanelsContainer.SubPanels.Count; ++index)
		{
			SalablesListPanel subPanel = this.SubPanelsContainer.SubPanels[index] as SalablesListPanel;
			if (subPanel != null)
			{
				subPanel.Unbind();
			}
		}

		this.SubPanelsContainer.UnsetContent();
		this.FiltersContainer.UnsetContent();
		if (this.subCategories != null)
		{
			this.subCategories.Clear();
			this.subCategories = null;
		}
		base.Unbind();
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		this.RefreshButtons();
	}

	/// <summary>
	/// Any filter change just refreshes the panel; the chosen toggle itself is not read here.
	/// </summary>
	public void OnToggleFilter(FilterToggle selectedFilter)
	{
		this.RefreshContent();
	}

	public void OnToggleResourceStock(SalableResourceStock salableResourceStock)
	{
		// A toggle that was switched off, or a null stock as sent by OnToggleResourceStockOff,
		// clears the selection instead of selecting it.
		if (salableResourceStock != null && salableResourceStock.SelectionToggle.State)
		{
			this.SelectedResourceStock = salableResourceStock;
		}
		else
		{
			this.SelectedResourceStock = null;
		}
		this.RefreshButtons();
	}

	public void OnToggleResourceStockOff()
	{
		this.OnToggleResourceStock(null);
	}

	public void OnToggleBoosterStock(SalableBoosterStock salableBoosterStock)
	{
		if (salableBoosterStock != null && salableBoosterStock.SelectionToggle.State)
		{
			this.SelectedBoosterStock = salableBoosterStock;
		}
		else
		{
			this.SelectedBoosterStock = null;
		}
		this.RefreshButtons();
	}

	public void OnToggleBoosterStockOff()
	{
		this.OnToggleBoosterStock(null);
	}

	protected override System.Collections.IEnumerator OnHide(bool instant)
	{
		// Clearing the category here makes the next OnShow fall back to the first category.
		this.FiltersContainer.SelectCategory(null);
		yield return base.OnHide(instant);
	}

	protected override System.Collections.IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// Clearing both selections on show resets the price label and quantity to empty and zero.
		this.SelectedResourceStock = null;
		this.SelectedBoosterStock = null;
		if (StaticString.IsNullOrEmpty(this.FiltersContainer.SelectedCategory) && (this.subCategories.Count > 0))
		{
			this.FiltersContainer.SelectCategory(this.subCategories[0]);
		}
		this.RefreshContent(); 
	}

	/// <summary>
	/// The order sets the default category. Strategic is first, so OnShow selects it when no
	/// category is selected.
	/// </summary>
	private void RetrieveSubCategories()
	{
		this.subCategories = new List<StaticString>();
		this.subCategories.Add(new StaticString("Strategic"));
		this.subCategories.Add(new StaticString("Luxury"));
		this.subCategories.Add(new StaticString("Booster")); 
    }

	/// <summary>
	/// The minus and plus callbacks go through the CurrentQuantity setter. RefreshButtons keeps
	/// them in range by disabling minus at 1 and plus at the stock quantity.
	/// </summary>
	private void OnQuantityMinusCB(GameObject obj)
	{
		this.CurrentQuantity--;
	}

	private void OnQuantityPlusCB(GameObject obj)
	{
		this.CurrentQuantity++;
	}

	private void OnSellCB(GameObject obj)
	{
		// The resource selection is checked first. A zero quantity or no selection skips
		// confirmation and only zeroes the quantity.
		if (this.CurrentQuantity > 0 && this.SelectedResourceStock != null)
		{
			string confirmationText = AgeLocalizer.Instance.LocalizeString("%ConfirmSell");
			// The message is the localized prefix followed by the quantity and name: a quantity of
			// 3 appends "3 " and the localized resource name.
			confirmationText += this.CurrentQuantity + " " + this.SelectedResourceStock.LocalizedResourceName;
			MessagePanel.Instance.Show(confirmationText, "%Confirmation", MessagePanelButtons.YesNo, OnSellTradableConfirmation, MessagePanelType.INFORMATIVE); 
        }
        else if (this.CurrentQuantity > 0 && this.SelectedBoosterStock != null)
        {
            string confirmationText = AgeLocalizer.Instance.LocalizeString("%ConfirmSell");
            confirmationText += this.CurrentQuantity + " " + this.SelectedBoosterStock.LocalizedName;
            MessagePanel.Instance.Show(confirmationText, "%Confirmation", MessagePanelButtons.YesNo, OnSellTradableConfirmation, MessagePanelType.INFORMATIVE);
        }
		else
		{
			this.CurrentQuantity = 0;
		}
	}

	private void OnSellTradableConfirmation(object sender, MessagePanelResultEventArgs e)
	{
		// Yes sells whichever stock is still selected, resource first. Any other result zeroes the
		// quantity but keeps the selection.
		if (e.Result == MessagePanelResult.Yes)
		{
			if (this.SelectedResourceStock != null)
			{
				this.SellResource(this.SelectedResourceStock.ResourceDefinition);
			}
            else if (this.SelectedBoosterStock != null)
			{
				this.SellBooster(this.SelectedBoosterStock.GuiStackedBooster);
			}
		}
		else
		{
			this.CurrentQuantity = 0;
		}
		this.RefreshButtons();
	}

	private void SellResource(ResourceDefinition resourceDefinition)
	{
		if (this.PlayerController != null)
		{
			// The order carries CurrentQuantity, so the quantity must be read before the reset
			// below. It is reset to 0 even when no player controller exists and no order is
			// posted.
			var order = new OrderSelloutTradableResource(this.PlayerController.Empire.Index, resourceDefinition.Name, this.CurrentQuantity);
			this.PlayerController.PostOrder(order);
		}
		this.CurrentQuantity = 0;
		this.RefreshButtons();
	}

	private void SellBooster(GuiStackedBooster guiStackedBooster)
	{
		if (this.PlayerController != null)
		{
            // Boosters are sold as individual items: the order lists the guids of the first
            // CurrentQuantity available vault boosters in the stack.
            var order = new OrderSelloutTradableBooster(this.PlayerController.Empire.Index, guiStackedBooster.BoosterDefinition.Name, guiStackedBooster.GetFirstAvailableVaultBoostersGuids(this.CurrentQuantity).ToArray());
            this.PlayerController.PostOrder(order);
		}
		this.CurrentQuantity = 0;
		this.RefreshButtons();
	}

	private void RefreshButtons()
	{
		// Controls are live only for a selection that has a definition and at least one unit. The
		// sell button is enabled even when the quantity is 0.
		if (this.SelectedResourceStock != null && this.SelectedResourceStock.ResourceDefinition != null && this.SelectedResourceStock.Quantity > 0)
		{
			// Minus is off at 1 or below and plus is off at the stock quantity. With 5 in stock
			// and 1 chosen, minus is off and plus is on.
			this.QuantityMinusButton.AgeTransform.Enable = this.CurrentQuantity > 1;
			this.QuantityPlusButton.AgeTransform.Enable = (this.CurrentQuantity < this.SelectedResourceStock.Quantity);
			this.SellButton.AgeTransform.Enable = true;
			string price =  this.GetFormattedPrice(this.SelectedResourceStock.ResourceDefinition, this.CurrentQuantity);
			this.SellButtonPriceLabel.Text = price;
			AgeTooltip tooltip = this.SellButton.AgeTransform.AgeTooltip;
			if (tooltip != null)
			{
				// The localized template has $Quantity, $TradableName and $Price replaced, then
				// goes through AgeUtils.CleanLine into the builder.
				string content = AgeLocalizer.Instance.LocalizeString("%MarketplaceSellDescription").Replace("$Quantity", this.CurrentQuantity.ToString()).Replace("$TradableName", this.SelectedResourceStock.LocalizedResourceName).Replace("$Price", price);
				StringBuilder tooltipContent = new StringBuilder();
				AgeUtils.CleanLine(content, ref tooltipContent);
				tooltip.Content = tooltipContent.ToString();  
            }
        }
        else if (this.SelectedBoosterStock != null && this.SelectedBoosterStock.BoosterDefinition != null && this.SelectedBoosterStock.Quantity > 0)
        {
            this.QuantityMinusButton.AgeTransform.Enable = this.CurrentQuantity > 1;
            this.QuantityPlusButton.AgeTransform.Enable = (this.CurrentQuantity < this.SelectedBoosterStock.Quantity);
            this.SellButton.AgeTransform.Enable = true;
            string price = this.GetFormattedPrice(this.SelectedBoosterStock.BoosterDefinition, this.CurrentQuantity);
            this.SellButtonPriceLabel.Text = price;
            AgeTooltip tooltip = this.SellButton.AgeTransform.AgeTooltip;
            if (tooltip != null)
            {
                string content = AgeLocalizer.Instance.LocalizeString("%MarketplaceSellDescription").Replace("$Quantity", this.CurrentQuantity.ToString()).Replace("$TradableName", this.SelectedBoosterStock.LocalizedName).Replace("$Price", price);
                StringBuilder tooltipContent = new StringBuilder();
                AgeUtils.CleanLine(content, ref tooltipContent);
                tooltip.Content = tooltipContent.ToString(); 
			}
		}
		else
		{
			// With nothing sellable selected, every control is off and both the price and the
			// tooltip are cleared.
			this.QuantityMinusButton.AgeTransform.Enable = false;
			this.QuantityPlusButton.AgeTransform.Enable = false;
			this.SellButton.AgeTransform.Enable = false;
			this.SellButtonPriceLabel.Text = string.Empty;
			AgeTooltip tooltip = this.SellButton.AgeTransform.AgeTooltip;
			if (tooltip != null)
			{
				tooltip.Content = null;
			}
		}
	}

	private string GetFormattedPrice(ResourceDefinition resourceDefinition, int quantity)
	{
		// Prices the whole quantity as a sellout including sales taxes, then wraps it as a single
		// EmpireMoney cost so GuiFormater renders it like any other cost.
		float price = TradableResource.GetPriceWithSalesTaxes(resourceDefinition.Name, TradableTransactionType.Sellout, this.Empire, quantity);
		ConstructionCost[] costs = new ConstructionCost[]
		{
			new ConstructionCost(DepartmentOfTheTreasury.Resources.EmpireMoney, price, true)
		};
		return GuiFormater.FormatCost(this.Empire, costs, true, 1); 
	}

    private string GetFormattedPrice(BoosterDefinition boosterDefinition, int quantity)
    {
        // Same as the resource overload, but priced through TradableBooster.
        float price = TradableBooster.GetPriceWithSalesTaxes(boosterDefinition.Name, TradableTransactionType.Sellout, this.Empire, quantity);
        ConstructionCost[] costs = new ConstructionCost[]
        {
            new ConstructionCost(DepartmentOfTheTreasury.Resources.EmpireMoney, price, true)
        };
        return GuiFormater.FormatCost(this.Empire, costs, true, 1);
    }
    #endregion
}
