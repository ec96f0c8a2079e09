/*
 * Shows a large icon for the context. It comes from an IImageFeatureProvider context, or else from
 * the GUI element of an IGuiEntity context or one looked up by the content string. Nothing happens
 * if Image is unset, and the image is left unchanged when no texture is found. OnHide releases the
 * texture by name once the base hide completes, then clears the reference.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureImage : GuiPanelFeature
{
	public AgePrimitiveImage Image;

	public override StaticString InternalName
	{
		get
		{
			return "Image";
		}
		protected set
		{
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		if (this.Image != null)
		{
			if (this.context is IImageFeatureProvider)
			{
				Texture2D image;
				if ((this.context as IImageFeatureProvider).TryGetTextureFromIcon(GuiPanel.IconSize.Large, out image))
				{
					this.Image.Image = image;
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
				if (guiElement != null && base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Large, out image))
				{
					this.Image.Image = image;
				}
			}
		}
		yield return base.OnShow(parameters);
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		yield return base.OnHide(instant);
		if (this.Image != null && this.Image.Image != null)
		{
			AgeManager.Instance.ReleaseDynamicTexture(this.Image.Image.name);
			this.Image.Image = null;
		}
		yield break;
	}
}
