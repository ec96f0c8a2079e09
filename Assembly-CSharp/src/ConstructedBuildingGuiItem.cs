/*
 * Draws one row of the city's building list, either for a city improvement or for a building on a
 * point of interest in the region. Each refresh sets one of CityImprovement and PointOfInterest
 * and clears the other, so code that handles the row's toggle through the client's
 * OnSwitchBuildingCB method can tell which kind of building the row shows. Only city improvements
 * show a money upkeep; region buildings hide the upkeep background.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class ConstructedBuildingGuiItem : MonoBehaviour
{
	public AgeTransform AgeTransform;

	public AgePrimitiveImage Image;

	public AgePrimitiveLabel Name;

	public AgeTransform UpkeepBackground;

	public AgePrimitiveLabel UpkeepCost;

	public AgePrimitiveLabel StatusSymbol;

	public AgeControlToggle Toggle;

	private string temp = string.Empty;

	public CityImprovement CityImprovement
	{
		get;
		private set;
	}

	public PointOfInterest PointOfInterest
	{
		get;
		private set;
	}

	/// <summary>
	/// Fills the name, icon and upkeep from the improvement's definition; the tooltip carries a
	/// ConstructibleTooltipData built for the city's empire.
	/// </summary>
	public void RefreshCityImprovement(City city, CityImprovement cityImprovement, GameObject client)
	{
		IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
		this.CityImprovement = cityImprovement;
		this.PointOfInterest = null;
		GuiElement guiElement;
		if (guiPanelHelper.TryGetGuiElement(this.CityImprovement.CityImprovementDefinition.Name, out guiElement))
		{
			AgeUtils.TruncateString(AgeLocalizer.Instance.LocalizeString(guiElement.Title), this.Name, out this.temp, '.');
			this.Name.Text = this.temp;
			Texture2D image;
			if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
			{
				this.Image.Image = image;
			}
		}
		this.UpkeepBackground.Alpha = 1f;
		// The upkeep text is the formatted CityMoneyUpkeep value followed by its symbol.
		this.UpkeepCost.Text = GuiFormater.FormatGui(this.CityImprovement.GetPropertyValue(SimulationProperties.CityMoneyUpkeep), false, true, false, 1) + Services.GetService<IGuiService>().FormatSymbol(SimulationProperties.CityMoneyUpkeep);
		// The background is sized to the text width plus the label's right margin on both sides,
		// so 40 pixels of text with a margin of 3 gives 46.
		this.UpkeepBackground.Width = this.UpkeepCost.Font.ComputeTextWidth(this.UpkeepCost.Text, true, false) + 2f * this.UpkeepCost.AgeTransform.PixelMarginRight;
		this.Toggle.OnSwitchMethod = "OnSwitchBuildingCB";
		this.Toggle.OnSwitchObject = client;
		this.AgeTransform.Enable = true;
		if (this.AgeTransform.AgeTooltip != null)
		{
			if (cityImprovement.CityImprovementDefinition != null)
			{
				this.AgeTransform.AgeTooltip.Class = cityImprovement.CityImprovementDefinition.TooltipClass;
				this.AgeTransform.AgeTooltip.Content = cityImprovement.CityImprovementDefinition.Name;
				this.AgeTransform.AgeTooltip.ClientData = new ConstructibleTooltipData(city.Empire, city, cityImprovement.CityImprovementDefinition);
			}
			else
			{
				this.AgeTransform.AgeTooltip.Class = string.Empty;
				this.AgeTransform.AgeTooltip.Content = string.Empty;
				this.AgeTransform.AgeTooltip.ClientData = null;
			}
		}
	}

	/// <summary>
	/// Region variant: it looks elements up through the supplied helper rather than the GUI
	/// service, and it shows no upkeep.
	/// </summary>
	public void RefreshRegionBuilding(City city, PointOfInterest pointOfInterest, IGuiPanelHelper helper, GameObject client)
	{
		this.CityImprovement = null;
		this.PointOfInterest = pointOfInterest;
		GuiElement guiElement;
		if (helper.TryGetGuiElement(this.PointOfInterest.PointOfInterestImprovement.Name, out guiElement))
		{
			AgeUtils.TruncateString(AgeLocalizer.Instance.LocalizeString(guiElement.Title), this.Name, out this.temp, '.');
			this.Name.Text = this.temp;
			Texture2D image;
			if (helper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
			{
				this.Image.Image = image;
			}
		}
		// Upkeep is hidden here because no upkeep value is computed for region buildings.
		this.UpkeepBackground.Alpha = 0f;
		this.Toggle.OnSwitchMethod = "OnSwitchBuildingCB";
		this.Toggle.OnSwitchObject = client;
		this.AgeTransform.Enable = true;
		if (this.AgeTransform.AgeTooltip != null)
		{
			if (pointOfInterest.PointOfInterestImprovement != null)
			{
				this.AgeTransform.AgeTooltip.Class = pointOfInterest.PointOfInterestImprovement.TooltipClass;
				this.AgeTransform.AgeTooltip.Content = pointOfInterest.PointOfInterestImprovement.Name;
				this.AgeTransform.AgeTooltip.ClientData = new ConstructibleTooltipData(city.Empire, city, pointOfInterest.PointOfInterestImprovement);
			}
			else
			{
				this.AgeTransform.AgeTooltip.Class = string.Empty;
				this.AgeTransform.AgeTooltip.Content = string.Empty;
				this.AgeTransform.AgeTooltip.ClientData = null;
			}
		}
	}

	/// <summary>
	/// Clears the shown entities, the toggle's client and the tooltip data so the destroyed row
	/// holds none of them.
	/// </summary>
	protected void OnDestroy()
	{
		this.CityImprovement = null;
		this.PointOfInterest = null;
		this.Toggle.OnSwitchObject = null;
		if (this.AgeTransform.AgeTooltip != null)
		{
			this.AgeTransform.AgeTooltip.ClientData = null;
		}
	}
}
