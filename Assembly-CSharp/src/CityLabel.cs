/*
 * Floating map label for one city: its name in the empire's colour, the faction logo, a siege marker
 * and a pin line down to the district, whose height the layer panel sets. Bind attaches the label to
 * a city and sets up the tooltip; RefreshContent fills in the visuals; Unbind and OnDestroy release
 * the city. The layer panel places the label LeftOffset to the left of the anchor, so it is centred.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class CityLabel : MonoBehaviour
{
	public AgeTransform AgeTransform;

	public AgePrimitiveImage FactionBackground;

	public AgePrimitiveLabel CityName;

	public AgePrimitiveImage FactionSymbol;

	public AgeTransform SiegeGroup;

	public AgePrimitiveImage PinLine;

	private IGuiPanelHelper panelHelper;

	public City City { get; private set; }

	public float Height
	{
		get
		{
			return this.AgeTransform.Height;
		}
	}

	public float LeftOffset
	{
		get
		{
			return 0.5f * this.AgeTransform.Width;
		}
	}

	public void Bind(City city, IGuiPanelHelper helper)
	{
		if (this.City != null)
		{
			this.Unbind();
		}
		this.City = city;
		this.panelHelper = helper;
		this.AgeTransform.AgeTooltip.Class = "City";
	}

	public void Unbind()
	{
		this.City = null;
		this.panelHelper = null;
		this.AgeTransform.AgeTooltip.ClientData = null;
	}

	public void RefreshContent()
	{
		// A label with no city, or with a city whose GUID is no longer valid, keeps its visuals.
		if (this.City == null || !this.City.GUID.IsValid)
		{
			return;
		}
		this.CityName.Text = this.City.LocalizedName;
		this.AgeTransform.AgeTooltip.Content = this.City.LocalizedName;
		this.AgeTransform.AgeTooltip.ClientData = this.City;
		if (this.City.Empire != null)
		{
			this.FactionBackground.TintColor = this.City.Empire.Color;
			this.PinLine.TintColor = this.City.Empire.Color;
			GuiElement guiElement;
			Texture2D image;
			if (this.panelHelper.TryGetGuiElement(this.City.Empire.Faction.Affinity.Name, out guiElement) && this.panelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.LogoLarge, out image))
			{
				this.FactionSymbol.Image = image;
			}
		}
		this.SiegeGroup.Visible = this.City.BesiegingEmpire != null;
	}

	private void OnDestroy()
	{
		this.Unbind();
	}
}
