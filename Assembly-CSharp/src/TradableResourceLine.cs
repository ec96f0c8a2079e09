/*
 * Fills one marketplace row for a resource lot. Bind looks up the resource definition in its
 * database and then the gui element named after it, and RefreshContent writes the name, images,
 * quantity, buyout price, price deviation and tooltip into the widgets. If any Bind lookup fails
 * the row is hidden, and RefreshContent returns early while those fields are missing, so Bind must
 * run before a refresh. Unbind drops the references and the tooltip's client data before the base
 * class unbinds.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using UnityEngine;

public class TradableResourceLine : TradableLine
{
	public TradableResource TradableResource { get; private set; }

	public override Tradable Tradable { get { return this.TradableResource; } }

	public int Quantity { get; private set; }

	public AgePrimitiveImage ResourceImage;
	public AgePrimitiveImage ResourceIcon;
	public AgePrimitiveLabel NameLabel;
	public AgePrimitiveLabel QuantityLabel;
	private GuiElement resourceGuiElement;
	private ResourceDefinition resourceDefinition;

	public override void Bind(ITradable tradable, Empire empire, TradablesListPanel parent)
	{
		base.Bind(tradable, empire, parent);

		// A lot with no resource name cannot be looked up, so the row is hidden and the definition
		// and gui element stay null.
		this.TradableResource = tradable as TradableResource;
		if (this.TradableResource.ResourceName == null)
		{
			this.AgeTransform.Visible = false;
			return;
		}

		var resourceDefinitions = Cyrotor.Unity.Framework.Databases.GetDatabase<ResourceDefinition>(false);
		if (!resourceDefinitions.TryGetValue(this.TradableResource.ResourceName, out this.resourceDefinition))
		{
			this.AgeTransform.Visible = false;
			return;
		}

		// The gui element key is the definition's name as resolved for this empire, not the raw
		// resource name.
		if (!guiPanelHelper.TryGetGuiElement(this.resourceDefinition.GetName(this.empire), out this.resourceGuiElement))
		{
			this.AgeTransform.Visible = false;
			return;
		}
	}

	public override void Unbind()
	{
		this.resourceGuiElement = null;
		this.resourceDefinition = null;
		this.TradableResource = null;

		var ageTooltip = this.AgeTransform.AgeTooltip;
		if (ageTooltip != null)
		{
			ageTooltip.ClientData = null;
		}

		base.Unbind();
	}

	public override void RefreshContent()
	{
		// This also returns on an empty name, which Bind lets through, and whenever a Bind lookup
		// failed.
		if (StaticString.IsNullOrEmpty(this.TradableResource.ResourceName) || this.resourceDefinition == null || this.resourceGuiElement == null)
		{
			return;
		}

		base.RefreshContent();

		this.LocalizedName = AgeLocalizer.Instance.LocalizeString(this.resourceGuiElement.Title);

		// The cast truncates, so a quantity of 12.7 is stored as 12. The quantity tooltip shows
		// the stored value, while the label formats the unrounded one.
		this.Quantity = (int)this.TradableResource.Quantity;
		this.Price = this.TradableResource.GetPriceWithSalesTaxes(TradableTransactionType.Buyout, this.empire);
		// Both prices include sales taxes for a buyout by this empire. A price of 120 against a
		// reference of 100 gives 20, and a lot cheaper than its reference gives a negative value.
		this.PriceLevel = this.Price - this.TradableResource.GetReferencePriceWithSalesTaxes(TradableTransactionType.Buyout, this.empire);

		this.DisplayResourceImage();
		this.DisplayResourceIcon();

		this.NameLabel.Text = this.LocalizedName;

		this.DisplayQuantity();

		this.DisplayPrice();
		this.DisplayPriceLevel();

		var ageTooltip = this.AgeTransform.AgeTooltip;
		if (ageTooltip != null)
		{
			var resourceTooltipData = new ResourceTooltipData(this.resourceDefinition, this.empire);
			ageTooltip.Class = resourceTooltipData.TooltipClass;
			ageTooltip.Content = this.resourceDefinition.Name;
			ageTooltip.ClientData = resourceTooltipData;
		}
	}

	private void DisplayResourceImage()
	{
		Texture2D texture2D;
		if (!this.guiPanelHelper.TryGetTextureFromIcon(this.resourceGuiElement, GuiPanel.IconSize.Large, out texture2D))
		{
			return;
		}

		this.ResourceImage.Image = texture2D;
	}

	private void DisplayResourceIcon()
	{
		Texture2D texture2D;
		if (!this.guiPanelHelper.TryGetTextureFromIcon(this.resourceGuiElement, GuiPanel.IconSize.Small, out texture2D))
		{
			return;
		}

		// The small icon is applied only when the gui element is an ExtendedGuiElement, whose
		// Color tints it; otherwise the icon keeps its previous image.
		var extendedGuiElement = this.resourceGuiElement as ExtendedGuiElement;
		if (extendedGuiElement == null)
		{
			return;
		}

		this.ResourceIcon.Image = texture2D;
		this.ResourceIcon.TintColor = extendedGuiElement.Color;
	}

	private void DisplayQuantity()
	{
		this.QuantityLabel.Text = GuiFormater.FormatGui(this.TradableResource.Quantity, false, false, false);

		var ageTooltip = this.QuantityLabel.AgeTransform.AgeTooltip;
		if (ageTooltip != null)
		{
			ageTooltip.Content = AgeLocalizer.Instance.LocalizeString("%MarketplaceTradableQuantityDescription").Replace("$Quantity", this.Quantity.ToString());
		}
	}
}
