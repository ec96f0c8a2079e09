/*
 * One row in the salables table for a strategic or luxury resource, showing icon, whole-unit
 * quantity and tooltip, with a selection toggle reported to the owning panel. The panel calls Bind
 * and then RefreshContent on every fill, passing the definition and the current stock; rows
 * without stock are disabled and made nearly transparent.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class SalableResourceStock : MonoBehaviour
{
	// Fields
	public AgeTransform AgeTransform;
	public AgePrimitiveImage ResourceImage;
	public AgePrimitiveLabel QuantityLabel;
	public AgeControlToggle SelectionToggle;
	private SalablesListPanel parent;

	// Properties
	public ResourceDefinition ResourceDefinition { get; set; }

	public string LocalizedResourceName { get; private set; }

	public int Quantity { get; set; }
	
	// Methods
	public void Bind(SalablesListPanel parent)
	{
		this.parent = parent;
	}

	public void Unbind()
	{
		this.parent = null;
	}

	public void RefreshContent(ResourceDefinition resourceDefinition, float quantity, SimulationObject context)
	{
		IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
		this.ResourceDefinition = resourceDefinition;
		// The cast truncates: a stock of 2.9 becomes 2 and 0.7 becomes 0, which then disables the
		// row.
		this.Quantity = (int)quantity;
		GuiElement guiElement;
		if (guiPanelHelper.TryGetGuiElement(resourceDefinition.GetName(context), out guiElement))
		{
			// The name is only updated when a GUI element exists, so otherwise the previous value
			// remains.
			this.LocalizedResourceName = AgeLocalizer.Instance.LocalizeString(guiElement.Title);
			Texture2D image;
			if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
			{
				this.ResourceImage.Image = image;
			}
			ExtendedGuiElement extendedGuiElement = guiElement as ExtendedGuiElement;
			if (extendedGuiElement != null)
			{
				this.ResourceImage.TintColor = extendedGuiElement.Color;
			}
		}
		this.QuantityLabel.Text = GuiFormater.FormatGui(this.Quantity);
		// Every refresh clears the toggle; the panel's reselect pass turns it back on for the
		// previously selected resource.
		this.SelectionToggle.State = false;
		if (this.Quantity > 0)
		{
			this.AgeTransform.Enable = true;
			this.AgeTransform.Alpha = 1f;
			if (this.AgeTransform.AgeTooltip != null)
			{
				ResourceTooltipData resourceTooltipData = new ResourceTooltipData(resourceDefinition, null);
				this.AgeTransform.AgeTooltip.Class = resourceTooltipData.TooltipClass;
				this.AgeTransform.AgeTooltip.Content = resourceDefinition.Name;
				this.AgeTransform.AgeTooltip.ClientData = resourceTooltipData;
				return;
			}
		}
		else
		{
			this.AgeTransform.Enable = false;
			// A tiny alpha instead of 0 keeps the row passing the panel's Alpha > 0 checks, where
			// its zero Quantity then excludes it.
			this.AgeTransform.Alpha = 0.005f;
			if (this.AgeTransform.AgeTooltip != null)
			{
				this.AgeTransform.AgeTooltip.Class = string.Empty;
				this.AgeTransform.AgeTooltip.Content = string.Empty;
				this.AgeTransform.AgeTooltip.ClientData = null;
			}
		}
	}

	private void OnToggleCB(GameObject obj)
	{
		this.parent.OnToggleSalableResourceStock(this);
	}
}
