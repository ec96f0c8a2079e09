/*
 * Adds a small Icon to the image feature, found through the same provider chain as the large
 * image. base.OnShow is PanelFeatureImage's show, so the large Image is filled as well.
 * base.OnHide is PanelFeatureImage's hide, which releases and clears the large Image.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureImageAction : PanelFeatureImage
{
	public AgePrimitiveImage Icon;

	public override StaticString InternalName
	{
		get
		{
			return "ImageAction";
		}
		protected set
		{
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		if (this.Icon != null)
		{
			if (this.context is IImageFeatureProvider)
			{
				Texture2D image;
				if ((this.context as IImageFeatureProvider).TryGetTextureFromIcon(GuiPanel.IconSize.Small, out image))
				{
					this.Icon.Image = image;
				}
			}
			else
			{
				GuiElement guiElement = null;
				if (this.context != null && this.context is IGuiEntity)
				{
					guiElement = (this.context as IGuiEntity).Gui;
				}
				else if (base.GuiService.GuiPanelHelper.TryGetGuiElement(this.content, out guiElement))
				{
				}
				Texture2D image;
				if (guiElement != null && base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
				{
					this.Icon.Image = image;
				}
			}
		}
		// This runs PanelFeatureImage.OnShow, so the large image is set after the icon.
		yield return base.OnShow(parameters);
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// PanelFeatureImage.OnHide releases the large image's texture and sets Image to null.
		yield return base.OnHide(instant);
		if (this.Image != null && this.Image.Image != null)
		{
			AgeManager.Instance.ReleaseDynamicTexture(this.Image.Image.name);
			this.Image.Image = null;
		}
		yield break;
	}
}
