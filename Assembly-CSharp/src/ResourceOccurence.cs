/*
 * Shows one resource deposit near the city as a tinted icon, dimmed to half opacity when it is not
 * available. Its tooltip takes its class from the resource's definition and holds the point of
 * interest as its data. When the point has no ResourceName entry, or no GUI element matches that
 * name, the icon, opacity and tooltip keep their earlier values.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class ResourceOccurence : MonoBehaviour
{
	public AgeTransform AgeTransform;

	public AgePrimitiveImage Image;

	private string tooltipClass;

	/// <summary>
	/// Static, so every instance shares it as the out target of the lookup; it holds the name from
	/// the most recent RefreshContent.
	/// </summary>
	private static string resourceName = string.Empty;

	public void RefreshContent(PointOfInterest resourcePoint, bool available, Empire empire)
	{
		IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
		GuiElement guiElement = null;
		if (resourcePoint.PointOfInterestDefinition.TryGetValue("ResourceName", out ResourceOccurence.resourceName) && guiPanelHelper.TryGetGuiElement(ResourceOccurence.resourceName, out guiElement))
		{
			Texture2D image;
			if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
			{
				this.Image.Image = image;
			}
			ExtendedGuiElement extendedGuiElement = guiElement as ExtendedGuiElement;
			if (extendedGuiElement != null)
			{
				this.Image.TintColor = extendedGuiElement.Color;
			}
			this.AgeTransform.Alpha = ((!available) ? 0.5f : 1f);
			AgeTooltip ageTooltip = this.AgeTransform.AgeTooltip;
			if (ageTooltip != null)
			{
				IDatabase<ResourceDefinition> database = Databases.GetDatabase<ResourceDefinition>(false);
				ResourceDefinition value = database.GetValue(ResourceOccurence.resourceName);
				if (value != null)
				{
					ResourceTooltipData resourceTooltipData = new ResourceTooltipData(value, empire);
					ageTooltip.Class = resourceTooltipData.TooltipClass;
				}
				else
				{
					ageTooltip.Class = string.Empty;
				}
				ageTooltip.Content = ResourceOccurence.resourceName;
				ageTooltip.ClientData = resourcePoint;
			}
		}
	}

	/// <summary>
	/// Clears the point-of-interest reference held by the tooltip.
	/// </summary>
	private void OnDestroy()
	{
		AgeTooltip ageTooltip = this.AgeTransform.AgeTooltip;
		if (ageTooltip != null)
		{
			ageTooltip.ClientData = null;
		}
	}
}
