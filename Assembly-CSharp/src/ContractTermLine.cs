/*
 * Displays one contract term row with its name, icon, cost and tooltip, plus minus and plus
 * buttons for terms that trade a resource or boosters. Bind builds a GuiDiplomaticTerm for the
 * display data, seeds the quantity, stores the owning panel and shows or hides the quantity group.
 * The quantity setter clamps the value to the term's stock, rewrites the label and updates the
 * buttons through RefreshContent. The button callbacks step the quantity by one and notify the
 * panel. Any other kind of term keeps a quantity of zero.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System;
using System.Text;
using UnityEngine;
public class ContractTermLine : MonoBehaviour
{
	public const float HorizontalMargin = 2f;

	public AgeTransform SelectionGroup;

	public AgeTransform NameGroup;

	public AgePrimitiveImage IconImage;

	public AgePrimitiveLabel TitleLabel;

	public AgePrimitiveLabel CostLabel;

	public AgeTransform QuantityGroup;

	public AgePrimitiveLabel QuantityLabel;

	public AgeControlButton QuantityMinusButton;

	public AgeControlButton QuantityPlusButton;

	private ContractPanel parent;

	private GuiDiplomaticTerm guiDiplomaticTerm;

	private float currentQuantity;

	public ContractTermLine()
	{
	}

	public AgeTransform AgeTransform
	{
		get
		{
			return GetComponent<AgeTransform>();
		}
	}

	public DiplomaticTerm ContractTerm
	{
		get;
		private set;
	}

	public float CurrentQuantity
	{
		get
		{
			return currentQuantity;
		}
		set
		{
			if (ContractTerm is DiplomaticTermResourceExchange || ContractTerm is DiplomaticTermBoosterExchange)
			{
				float stockValue = guiDiplomaticTerm.StockValue;
				// The value is clamped to between 0 and the stock: with a stock of 12, setting 15
				// stores 12 and setting -1 stores 0, and the label then shows the current value
				// over the stock.
				currentQuantity = Mathf.Clamp(value, 0f, stockValue);
				QuantityLabel.Text = new StringBuilder().Append(GuiFormater.FormatGui(currentQuantity, false, false, false, 1)).Append("/").Append(GuiFormater.FormatGui(stockValue, false, false, false, 1)).ToString();
				// Button states are recomputed on every change, including the first value set in
				// Bind.
				RefreshContent();
			}
			else
			{
				currentQuantity = 0f;
			}
		}
	}

	public bool IsOtherEmpire
	{
		get
		{
			IGameService service = Services.GetService<IGameService>();
			IPlayerControllerRepositoryService service2 = service.Game.Services.GetService<IPlayerControllerRepositoryService>();
			// This is true when the empire that provides the term is not the active player's
			// empire.
			return ContractTerm.EmpireWhichProvides != service2.ActivePlayerController.Empire;
		}
	}

	public string LocalizedName
	{
		get;
		private set;
	}

	public void Bind(DiplomaticTerm contractTerm, ContractPanel parent)
	{
		IGuiPanelHelper service = Services.GetService<IGuiService>().GuiPanelHelper;
		ContractTerm = contractTerm;
		guiDiplomaticTerm = new GuiDiplomaticTerm(ContractTerm);
		LocalizedName = guiDiplomaticTerm.LocalizedName;
		TitleLabel.Text = LocalizedName;
		AgeTooltip ageTooltip = NameGroup.AgeTooltip;
		// The cast makes the comparison use Unity's overloaded equality, which also treats a
		// destroyed tooltip as null.
		if ((UnityEngine.Object)ageTooltip != (UnityEngine.Object)null)
		{
			GuiElement guiElement = default(GuiElement);
			ageTooltip.Class = "Simple";
			if (service.TryGetGuiElement(ContractTerm.Definition.Name, out guiElement))
			{
				ageTooltip.Content = guiElement.Description;
			}
		}
		IconImage.Image = guiDiplomaticTerm.IconTexture;
		IconImage.TintColor = guiDiplomaticTerm.IconColor;
		if (this.ContractTerm is DiplomaticTermResourceExchange)
		{
			DiplomaticTermResourceExchange diplomaticTermResourceExchange = this.ContractTerm as DiplomaticTermResourceExchange;
			// Resource amounts are floored, so 7.6 becomes 7 before it is clamped to the stock.
			CurrentQuantity = Mathf.Floor(diplomaticTermResourceExchange.Amount);
		}
		else if (this.ContractTerm is DiplomaticTermBoosterExchange)
		{
			DiplomaticTermBoosterExchange diplomaticTermBoosterExchange = this.ContractTerm as DiplomaticTermBoosterExchange;
			// The booster quantity is the number of booster GUIDs in the term.
			CurrentQuantity = diplomaticTermBoosterExchange.BoosterGUID.Length;
		}
		// The parent is assigned after the quantity is seeded; the setter does not use it.
		this.parent = parent;
		guiDiplomaticTerm.DisplayCost(CostLabel, CostLabel.AgeTransform.AgeTooltip);
		UpdateQuantityGroupVisibility();
	}

	public void Unbind()
	{
		this.parent = null;
	}

	public void RefreshContent()
	{
		if (ContractTerm != null && (ContractTerm is DiplomaticTermResourceExchange || ContractTerm is DiplomaticTermBoosterExchange))
		{
			if (guiDiplomaticTerm.StockValue > 0f)
			{
				// Minus is enabled only above 1 and plus only below the stock, so with a stock of
				// 5 and a quantity of 5, minus is on and plus is off.
				QuantityMinusButton.AgeTransform.Enable = (CurrentQuantity > 1f);
				QuantityPlusButton.AgeTransform.Enable = (CurrentQuantity < guiDiplomaticTerm.StockValue);
			}
			else
			{
				// With no stock, both buttons stay off whatever the quantity is.
				QuantityMinusButton.AgeTransform.Enable = false;
				QuantityPlusButton.AgeTransform.Enable = false;
			}
		}
	}

	protected void OnApplyHighDefinition(float scale)
	{
		// Recomputes the right margin from the quantity group's current width and the current
		// upscale factor.
		UpdateQuantityGroupVisibility();
	}

	private void OnClickLineCB(GameObject obj)
	{
		parent.OnClickContractTermLine(this);
	}

	private void OnQuantityMinusCB(GameObject obj)
	{
		// The change goes through the setter, so the value is clamped and the label and buttons
		// are refreshed before the panel is notified.
		CurrentQuantity -= 1f;
		parent.OnChangeContractTermLineQuantity(this);
	}

	private void OnQuantityPlusCB(GameObject obj)
	{
		CurrentQuantity += 1f;
		parent.OnChangeContractTermLineQuantity(this);
	}

	private void UpdateQuantityGroupVisibility()
	{
		if (ContractTerm is DiplomaticTermResourceExchange || ContractTerm is DiplomaticTermBoosterExchange)
		{
			QuantityGroup.Visible = true;
			// Room is kept on the right for the quantity group plus a 2-pixel gap scaled by the
			// upscale factor: a width of 80 at a factor of 1.5 gives 83.
			SelectionGroup.PixelMarginRight = QuantityGroup.Width + 2f * AgeUtils.CurrentUpscaleFactor();
		}
		else
		{
			QuantityGroup.Visible = false;
			SelectionGroup.PixelMarginRight = 0f;
		}
	}
}
