/*
 * Fills one "resource discovered" line for a city. The select button is wired to activate the
 * client with the city as its data. The resource's GUI element supplies the large icon, a resource
 * tooltip and a localized label built from the resource title and the city name. If the resource
 * has no GUI element, only the button is set.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ResourceDiscoveredLine : MonoBehaviour
{
	public void RefreshContent(City city, ResourceDefinition resourceDefinition, GameObject client)
	{
		IGuiPanelHelper guiPanelHelper = Cyrotor.Unity.Framework.Services.GetService<IGuiService>().GuiPanelHelper;
		this.SelectButton.OnActivateObject = client;
		this.SelectButton.OnActivateDataObject = city;
		GuiElement guiElement;
		if (guiPanelHelper.TryGetGuiElement(resourceDefinition.Name, out guiElement))
		{
			Texture2D image;
			// The tooltip is only set up when an icon texture is found; the label is written
			// either way.
			if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Large, out image))
			{
				this.ResourceIcon.Image = image;
				AgeTooltip ageTooltip = this.ResourceIcon.AgeTransform.AgeTooltip;
				ResourceTooltipData resourceTooltipData = new ResourceTooltipData(resourceDefinition, city.Empire);
				ageTooltip.Class = resourceTooltipData.TooltipClass;
				ageTooltip.Content = resourceDefinition.Name;
				ageTooltip.ClientData = resourceTooltipData;
			}
			this.DiscoveredLabel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NotificationResourceDiscoveredFormat"), AgeLocalizer.Instance.LocalizeString(guiElement.Title), city.LocalizedName);
		}
	}

	public AgeControlButton SelectButton;

	public AgePrimitiveImage ResourceIcon;

	public AgePrimitiveLabel DiscoveredLabel;
}
