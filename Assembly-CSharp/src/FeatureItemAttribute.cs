/*
 * Fills one tooltip row for an attribute: a title, a tooltip, an icon, and the attribute's value
 * read from the target. If a max identifier is given, the value reads as current/max, both
 * formatted the same way. If the identifier has no GUI element, the raw identifier is shown as the
 * title.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class FeatureItemAttribute : MonoBehaviour
{
	public AgeTransform AgeTransform;
	public AgePrimitiveImage Icon;
	public AgePrimitiveLabel Title;
	public AgePrimitiveLabel Value;

	public void SetContent(string identifier, string maxIdentifier, IGuiPanelHelper helper, IAttributeFeatureProvider target)
	{
		GuiElement guiElement;
		if (helper.TryGetGuiElement(identifier, out guiElement))
		{
			this.Title.Text = guiElement.Title;
			this.AgeTransform.AgeTooltip.Content = guiElement.Description;
			Texture2D image;
			if (helper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
			{
				this.Icon.Image = image;
			}

			ExtendedGuiElement extendedGuiElement = guiElement as ExtendedGuiElement;
			if (extendedGuiElement != null)
			{
				this.Title.TintColor = extendedGuiElement.Color;
			}
		}
		else
		{
			this.Title.Text = identifier;
			this.Value.Text = string.Empty;
		}

		// The value is always read and formatted, whether or not a GUI element was found.
		float attributeValue = target.GetAttributeValue(identifier);
		this.Value.Text = GuiFormater.FormatGui(attributeValue, false, true, false, 1);
		if (!string.IsNullOrEmpty(maxIdentifier))
		{
			attributeValue = target.GetAttributeValue(maxIdentifier);
			this.Value.Text += "/";
			this.Value.Text += GuiFormater.FormatGui(attributeValue, false, true, false, 1);
		}
	}
}
