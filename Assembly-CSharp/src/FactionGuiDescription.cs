/*
 * Shows a faction's localized name and description and, when its affinity resolves to a gui
 * element with a large logo icon, that logo. Bind and Unbind only store or clear the faction, so
 * RefreshContent must follow Bind to fill the labels.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// A faction's card: its localized name and description, and the logo of its affinity.
/// </summary>
public class FactionGuiDescription : MonoBehaviour
{
	public AgeTransform AgeTransform;

	public AgePrimitiveLabel FactionName;

	public AgePrimitiveLabel FactionDescription;

	public AgePrimitiveImage FactionLogo;

	public Faction Faction { get; private set; }

	public void Bind(Faction faction)
	{
		this.Faction = faction;
	}

	public void Unbind()
	{
		this.Faction = null;
	}

	public void RefreshContent()
	{
		// With no faction bound, the labels and logo keep what they last showed.
		if (this.Faction == null)
		{
			return;
		}
		this.FactionName.Text = this.Faction.LocalizedName;
		this.FactionDescription.Text = this.Faction.LocalizedDescription;
		IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
		GuiElement guiElement;
		Texture2D image;
		// If any lookup fails, the previous logo stays in place.
		if (this.Faction.Affinity != null && guiPanelHelper.TryGetGuiElement(this.Faction.Affinity.Name, out guiElement) && guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.LogoLarge, out image))
		{
			this.FactionLogo.Image = image;
		}
	}
}
