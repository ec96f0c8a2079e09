/*
 * Fills a tooltip header with a large image, a title, and a category line that can carry a small
 * icon and a sub-category. Each part tries provider interfaces on the context first:
 * IImageFeatureProvider, ITitleFeatureProvider, IGuiEntity and ICategoryProvider. Failing those,
 * it uses a GUI element looked up by the content string. OnHide releases the header image's
 * dynamic texture and clears it.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureHeader : GuiPanelFeature
{
	public AgePrimitiveImage Image;

	public AgePrimitiveLabel Title;

	public AgePrimitiveImage CategoryIcon;

	public AgePrimitiveLabel CategoryTitle;

	/// <summary>
	/// Holds the category text as it is built, and is reset on every show.
	/// </summary>
	private string format = string.Empty;

	public override StaticString InternalName
	{
		get
		{
			return "Header";
		}
		protected set
		{
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		GuiElement guiElement = null;
		if (this.Image != null)
		{
			// The image is replaced only when a texture is found; otherwise it keeps whatever it
			// already held.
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
		// A content string starting with "%" is used as the title directly, ahead of every
		// provider.
		if (this.content.StartsWith("%"))
		{
			this.Title.Text = this.content;
		}
		else if (this.context is ITitleFeatureProvider)
		{
			this.Title.Text = (this.context as ITitleFeatureProvider).Title;
		}
		else if (this.context != null && this.context is IGuiEntity && (this.context as IGuiEntity).Gui != null)
		{
			this.Title.Text = (this.context as IGuiEntity).Gui.Title;
		}
		else if (base.GuiService.GuiPanelHelper.TryGetGuiElement(this.content, out guiElement))
		{
			this.Title.Text = guiElement.Title;
		}
		else
		{
			this.Title.Text = this.content;
		}
		// Category lookup order is the ICategoryProvider's Category element, then the IGuiEntity's
		// Gui, then the content lookup. guiElement is cleared first so the image's element cannot
		// leak into it.
		this.format = string.Empty;
        guiElement = null;
		if (!(this.context is ICategoryProvider) || !base.GuiService.GuiPanelHelper.TryGetGuiElement((this.context as ICategoryProvider).Category, out guiElement))
		{
			if (this.context != null && this.context is IGuiEntity)
			{
				guiElement = (this.context as IGuiEntity).Gui;
			}
			else if (!base.GuiService.GuiPanelHelper.TryGetGuiElement(this.content, out guiElement))
			{
			}
		}
		if (guiElement != null)
		{
			this.format = AgeLocalizer.Instance.LocalizeString(guiElement.Title);
			Texture2D categoryImage;
			if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out categoryImage))
			{
				this.CategoryIcon.AgeTransform.Visible = true;
				this.CategoryIcon.Image = categoryImage;
				this.CategoryTitle.AgeTransform.AttachLeft = true;
				this.CategoryTitle.AgeTransform.AttachRight = true;
			}
			else
			{
				// Without a small icon, the icon is hidden and the title is unanchored on both
				// sides, then moved to the icon's X position.
				this.CategoryIcon.AgeTransform.Visible = false;
				this.CategoryTitle.AgeTransform.AttachLeft = false;
				this.CategoryTitle.AgeTransform.AttachRight = false;
				this.CategoryTitle.AgeTransform.X = this.CategoryIcon.AgeTransform.X;
			}
		}
		else
		{
			// If no element resolves, the localized content string itself becomes the category
			// text.
			this.format = AgeLocalizer.Instance.LocalizeString(this.content);
		}
        // Cleared again so a sub-category is appended only when an ICategoryProvider's SubCategory
        // resolves to an element. For example, this gives "Weapons (Swords)".
        guiElement = null;
		if (this.context is ICategoryProvider)
		{
			string subCategory = (this.context as ICategoryProvider).SubCategory;
			base.GuiService.GuiPanelHelper.TryGetGuiElement(subCategory, out guiElement);
		}
		if (guiElement != null)
		{
			this.format = this.format + " (" + AgeLocalizer.Instance.LocalizeString(guiElement.Title) + ")";
		}
		this.CategoryTitle.Text = this.format;
		yield return base.OnShow(parameters);
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		yield return base.OnHide(instant);
		// The texture is released only after the base hide has completed.
		if (this.Image != null && this.Image.Image != null)
		{
			AgeManager.Instance.ReleaseDynamicTexture(this.Image.Image.name);
			this.Image.Image = null;
		}
		yield break;
	}
}
