/*
 * Shows a season-change notification. The title, description and icons come from the GUI element
 * named by the notification. When the season provides simulation effects, they are parsed into a
 * list and loaded into the effect mapper, which is initialized once per loaded game. The effects
 * group is visible only when that list is non-empty, and the description group's bottom margin is
 * set to leave room for it. Hiding clears the list and unloads the effects so the next show starts
 * empty.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using UnityEngine;

public class NotificationPanelSeasonChange : NotificationPanelBase
{
	public AgeTransform DescriptionGroup;

	public AgeControlScrollView DescriptionSW;

	public AgeControlScrollView EffectsSW;

	public AgePrimitiveLabel Description;

	public AgeTransform EffectsGroup;

	public GuiEffectMapper SeasonEffectsMapper;

	/// <summary>
	/// Filled in OnShow and cleared in OnHide.
	/// </summary>
	private List<EffectDescription> effectDescriptions = new List<EffectDescription>();

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		IGuiService guiService = Services.GetService<IGuiService>();
		this.SeasonEffectsMapper.Initialize(guiService, true);
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (this.guiNotification != null && this.notificationItem != null)
		{
			GuiNotificationSeasonChange guiNotificationSeasonChange = this.guiNotification as GuiNotificationSeasonChange;
			if (guiNotificationSeasonChange != null)
			{
				GuiElement guiElement;
				// If no element exists, the title, description and icons keep their previous
				// values, but the effects below are still handled.
				if (base.GuiService.GuiPanelHelper.TryGetGuiElement(guiNotificationSeasonChange.GetGuiElementName(), out guiElement))
				{
					this.Title.Text = guiElement.Title;
					this.Description.Text = guiElement.Description;
					((AgePrimitive)this.Description).AgeTransform.Height = this.DescriptionSW.Viewport.Height;
					Texture2D image;
					if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
					{
						this.Icon.Image = image;
					}
					if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Large, out image))
					{
						this.ImmersiveImage.Image = image;
					}
				}
				IGuiService guiService = Services.GetService<IGuiService>();
				// A season that does not provide descriptor effects adds nothing, which leads to
				// the hidden-group branch below.
				if (guiNotificationSeasonChange.Season is IDescriptorEffectProvider)
				{
					guiService.GuiSimulationParser.ParseSimulationDescriptor(guiNotificationSeasonChange.Season as IDescriptorEffectProvider, this.effectDescriptions, null);
				}
				if (this.effectDescriptions.Count > 0)
				{
					this.EffectsGroup.Visible = true;
					this.EffectsSW.ResetUp();
					this.SeasonEffectsMapper.LoadEffects(this.effectDescriptions);
					AgeTransform mapperTransform = this.SeasonEffectsMapper.GetComponent<AgeTransform>();
					// The mapper's transform height is set to the height of the loaded effects
					// list, so the scroll view sees the real content size.
					mapperTransform.Height = this.SeasonEffectsMapper.EffectsList.Height;
					// The margin is the effects group height plus 2 pixels, scaled in high
					// definition. A 120-pixel group gives 122, or 123 with a factor of 1.5.
					this.DescriptionGroup.PixelMarginBottom = this.EffectsGroup.Height + 2f * ((!AgeUtils.HighDefinition) ? 1f : AgeUtils.HighDefinitionFactor);
				}
				else
				{
					this.EffectsGroup.Visible = false;
					// With no effects, the description takes the full height of the panel.
					this.DescriptionGroup.PixelMarginBottom = 0f;
				}
			}
		}
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.effectDescriptions.Clear();
		// Unloads the effects loaded in OnShow so they do not carry over to the next season.
		this.SeasonEffectsMapper.UnloadEffects();
		yield return base.OnHide(instant);
		yield break;
	}
}
