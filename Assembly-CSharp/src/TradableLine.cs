using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// Base of the marketplace rows: keeps the offer's empire and list panel, shows the price and how far it stands from
/// the reference price, and tells the list when its selection toggle switches.
/// </summary>
public abstract class TradableLine : MonoBehaviour
{
	public AgeTransform AgeTransform;

	public AgeControlToggle SelectionToggle;

	public AgePrimitiveLabel PriceLabel;

	public AgeTransform PriceLevelGroup;

	public AgePrimitiveLabel PriceLevelLabel;

	protected Empire empire;

	protected IGuiPanelHelper guiPanelHelper;

	protected TradablesListPanel parent;

	public abstract Tradable Tradable { get; }

	public string LocalizedName { get; protected set; }

	public float Price { get; protected set; }

	/// <summary>
	/// The price less the reference price: above zero the offer is dearer than usual.
	/// </summary>
	public float PriceLevel { get; protected set; }

	public virtual void Bind(ITradable tradable, Empire empire, TradablesListPanel parent)
	{
		this.empire = empire;
		this.parent = parent;
		this.guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
		this.AgeTransform.Visible = true;
		this.SelectionToggle.State = false;
		this.SelectionToggle.OnSwitchObject = base.gameObject;
		this.SelectionToggle.OnSwitchMethod = "OnToggleLineCB";
	}

	public virtual void Unbind()
	{
		this.SelectionToggle.OnSwitchObject = null;
		this.parent = null;
		this.empire = null;
		this.guiPanelHelper = null;
	}

	public virtual void RefreshContent()
	{
		this.LocalizedName = string.Empty;
		this.Price = 0f;
		this.PriceLevel = 0f;
	}

	protected void DisplayPrice()
	{
		this.PriceLabel.Text = GuiFormater.FormatGui(this.Price, false, false, false, 1);
	}

	protected virtual void DisplayPriceLevel()
	{
		this.PriceLevelLabel.Text = GuiFormater.FormatGui(this.PriceLevel, false, true, false, 1);
		this.PriceLevelLabel.TintColor = (this.PriceLevel > 0f) ? Color.red : ((this.PriceLevel < 0f) ? Color.green : Color.white);
	}

	private void OnToggleLineCB(GameObject obj)
	{
		if (this.parent != null)
		{
			this.parent.OnToggleLine(this);
		}
	}
}
