/*
 * Marketplace table line for a booster offer. Bind resolves the booster definition by name and
 * hides the line when the name is missing or unknown. RefreshContent then reads the quantity, the
 * one-unit buyout price with sales tax, and the price level, and fills the images, name, labels
 * and tooltips. Unbind clears these references and the tooltip client data before the base
 * cleanup, so the same line can later be bound to another offer.
 */
using Cyrotor.Endless.Fantasy;
using System;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class TradableBoosterLine : TradableLine
{
    public AgePrimitiveImage BoosterImage;
    public AgePrimitiveImage BoosterIcon;
    public AgePrimitiveLabel NameLabel;
    public AgePrimitiveLabel QuantityLabel;

    private GuiStackedBooster guiStackedBooster;

    private BoosterDefinition boosterDefinition;

    public TradableBooster TradableBooster { get; private set; }

    public override Tradable Tradable
    {
        get
        {
            return this.TradableBooster;
        }
    }

    public int Quantity { get; private set; }

    public override void Bind(ITradable tradable, Empire empire, TradablesListPanel parent)
    {
        base.Bind(tradable, empire, parent);
        this.TradableBooster = (tradable as TradableBooster);
        if (this.TradableBooster.BoosterDefinitionName == null)
        {
            // A hidden line keeps a null definition and null GuiStackedBooster, so RefreshContent
            // returns early for it.
            this.AgeTransform.Visible = false;
            return;
        }
        IDatabase<BoosterDefinition> database = Databases.GetDatabase<BoosterDefinition>(false);
        if (!database.TryGetValue(this.TradableBooster.BoosterDefinitionName, out this.boosterDefinition))
        {
            this.AgeTransform.Visible = false;
            return;
        }
        this.guiStackedBooster = new GuiStackedBooster(this.boosterDefinition);
    }

    public override void Unbind()
    {
        this.boosterDefinition = null;
        this.TradableBooster = null;
        this.guiStackedBooster = null;
        AgeTooltip ageTooltip = this.AgeTransform.AgeTooltip;
        if (ageTooltip != null)
        {
            ageTooltip.ClientData = null;
        }
        base.Unbind();
    }

    public override void RefreshContent()
    {
        // Lines whose Bind did not resolve a definition skip all refresh work, including the base
        // refresh.
        if (this.boosterDefinition == null || this.guiStackedBooster == null)
        {
            return;
        }
        base.RefreshContent();
        this.LocalizedName = this.guiStackedBooster.LocalizedName;
        this.Quantity = (int)this.TradableBooster.Quantity;
        // Buyout price of a single unit (quantity factor 1), including this empire's sales tax.
        this.Price = this.TradableBooster.GetPriceWithSalesTaxes(TradableTransactionType.Buyout, this.empire, 1f);
        // PriceLevel is the difference from the reference price. A price of 120 against a
        // reference of 100 gives 20; a positive value means the offer sits above reference.
        this.PriceLevel = this.Price - this.TradableBooster.GetReferencePriceWithSalesTaxes(TradableTransactionType.Buyout, this.empire);
        this.BoosterImage.Image = this.guiStackedBooster.IconTexture;
        this.BoosterImage.TintColor = this.guiStackedBooster.IconColor;
        this.BoosterIcon.Image = this.guiStackedBooster.IconTexture;
        this.BoosterIcon.TintColor = this.guiStackedBooster.IconColor;
        this.NameLabel.Text = this.LocalizedName;
        this.DisplayQuantity();
        this.DisplayPrice();
        this.DisplayPriceLevel();
    }

    private void DisplayQuantity()
    {
        // The label formats the raw tradable quantity. The tooltip substitutes the integer
        // Quantity into the localized "$Quantity" placeholder.
        this.QuantityLabel.Text = GuiFormater.FormatGui(this.TradableBooster.Quantity, false, false, false, 0);
        AgeTooltip ageTooltip = this.QuantityLabel.AgeTransform.AgeTooltip;
        if (ageTooltip != null)
        {
            ageTooltip.Content = AgeLocalizer.Instance.LocalizeString("%MarketplaceTradableQuantityDescription").Replace("$Quantity", this.Quantity.ToString());
        }
    }
}
