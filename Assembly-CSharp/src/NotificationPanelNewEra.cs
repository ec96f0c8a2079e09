/*
 * Fills the new-era panel. The GUI element is looked up by the event name followed by the era
 * number, and it supplies the description and both icons. The era title and effects text come from
 * localization keys built from the same number. Hiding releases the large image's dynamic texture
 * by its name.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationPanelNewEra : NotificationPanelBase
{
	public AgePrimitiveLabel EraTitle;

	public AgePrimitiveLabel EraDescription;

	public AgeModifierAlpha EffectsGroupModifier;

	public AgePrimitiveLabel EraEffects;

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (this.guiNotification != null && this.notificationItem != null)
		{
			GuiNotificationNewEra guiNotificationNewEra = this.guiNotification as GuiNotificationNewEra;
			GuiElement guiElement;
			// The era number is concatenated straight onto the event name, so era 3 looks up the
			// event name plus "3". If no such element exists, none of the fields below change.
			if (guiNotificationNewEra != null && base.GuiService.GuiPanelHelper.TryGetGuiElement(guiNotificationNewEra.RaisedEvent.EventName + guiNotificationNewEra.TechnologyEraDefinition.TechnologyEraNumber, out guiElement))
			{
				this.Title.Text = "%NotificationNewEraDescription";
				// The number is shown in Roman numerals, so era 4 becomes "IV" inside the
				// localized format string.
				this.EraTitle.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NotificationEraNumberFormat"), AgeUtils.ToRoman(guiNotificationNewEra.TechnologyEraDefinition.TechnologyEraNumber));
				this.EraDescription.Text = guiElement.Description;
				this.EffectsGroupModifier.StartAnimation();
				// For era 2 the key is "%NotificationNewEra2Effects".
				this.EraEffects.Text = AgeLocalizer.Instance.LocalizeString("%NotificationNewEra" + guiNotificationNewEra.TechnologyEraDefinition.TechnologyEraNumber + "Effects");
				Texture2D image;
				if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Large, out image))
				{
					this.ImmersiveImage.Image = image;
				}
				if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
				{
					this.Icon.Image = image;
				}
			}
		}
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// The texture is released only when an image with a non-empty name is present, which is
		// normally the large icon set in OnShow.
		if (this.ImmersiveImage.Image != null && !string.IsNullOrEmpty(this.ImmersiveImage.Image.name))
		{
			AgeManager.Instance.ReleaseDynamicTexture(this.ImmersiveImage.Image.name);
		}
		yield return base.OnHide(instant);
		yield break;
	}
}
