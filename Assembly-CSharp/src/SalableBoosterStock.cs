/*
 * One row in the salables table for a stack of identical boosters, showing icon, count and
 * tooltip, with a toggle that reports to the owning panel. Bind supplies the stack and the panel;
 * the read-only properties forward to the stack, so they work only between Bind and Unbind.
 */
using Cyrotor;
using Cyrotor.Endless.Fantasy;
using UnityEngine;

public class SalableBoosterStock : MonoBehaviour
{
	// Fields
	public AgeTransform AgeTransform;
	public AgePrimitiveImage BoosterImage;
	public AgePrimitiveLabel QuantityLabel;
	public AgeControlToggle SelectionToggle;
	private SalablesListPanel parent;

	// Properties
	public BoosterDefinition BoosterDefinition
	{
		get
		{
			return this.GuiStackedBooster.BoosterDefinition;
		}
	}

	public GuiStackedBooster GuiStackedBooster { get; private set; }

	public int Quantity
	{
		get
		{
			return this.GuiStackedBooster.Quantity;
		}
	}

	public string LocalizedName
	{
		get
		{
			return this.GuiStackedBooster.LocalizedName;
		}
	}

	// Methods
	public void Bind(GuiStackedBooster guiStackedBooster, SalablesListPanel parent)
	{
		this.GuiStackedBooster = guiStackedBooster;
		this.parent = parent;
	}

	public void Unbind()
	{
		this.parent = null;
		this.GuiStackedBooster = null;
	}

	public void RefreshContent()
	{
		this.BoosterImage.Image = this.GuiStackedBooster.IconTexture;
		this.BoosterImage.TintColor = this.GuiStackedBooster.IconColor;
		// The count is shown as a plain integer, without the formatter used for resources.
		this.QuantityLabel.Text = this.GuiStackedBooster.Quantity.ToString();
		this.AgeTransform.AgeTooltip.Class = this.GuiStackedBooster.BoosterDefinition.TooltipClass;
		this.AgeTransform.AgeTooltip.Content = this.GuiStackedBooster.BoosterDefinition.Name;
		this.AgeTransform.AgeTooltip.ClientData = this.GuiStackedBooster.BoosterDefinition;
	}

	private void OnToggleCB(GameObject obj)
	{
		// The panel reads this row's SelectionToggle.State to decide whether it becomes the
		// selection.
		this.parent.OnToggleSalableBoosterStock(this);
	}
}
