using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// Row of a unit list: the unit's (or a unit body's) image and title, with a toggle that tells the
/// client when the row is switched.
/// </summary>
public class UnitGuiItem : MonoBehaviour
{
	public AgeControlToggle UnitToggle;

	public AgePrimitiveImage UnitImage;

	public AgePrimitiveLabel UnitName;

	public GuiUnit GuiUnit { get; private set; }

	public UnitBodyDefinition UnitBody { get; private set; }

	/// <summary>
	/// Shows a unit; a click on the toggle sends OnUnitToggle to the client.
	/// </summary>
	public void RefreshContent(GuiUnit guiUnit, GameObject client, AgeTransform parent)
	{
		this.GuiUnit = guiUnit;
		this.UnitBody = null;
		this.SetToggle(client, "OnUnitToggle", guiUnit);
		if (this.UnitImage != null)
		{
			this.UnitImage.Image = guiUnit.GetPortraitTexture(GuiPanel.IconSize.Small);
		}
		if (this.UnitName != null)
		{
			this.UnitName.Text = guiUnit.Title;
		}
	}

	/// <summary>
	/// Shows a unit body the empire may design with; a click on the toggle sends OnUnitBodyToggle to
	/// the client.
	/// </summary>
	public void RefreshContent(Empire empire, UnitBodyDefinition unitBody, GameObject client, AgeTransform parent)
	{
		this.GuiUnit = null;
		this.UnitBody = unitBody;
		this.SetToggle(client, "OnUnitBodyToggle", unitBody);
		IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
		GuiElement guiElement;
		Texture2D texture;
		if (this.UnitImage != null && guiPanelHelper.TryGetGuiElement(unitBody.Name, out guiElement) && guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out texture))
		{
			this.UnitImage.Image = texture;
		}
		if (this.UnitName != null)
		{
			this.UnitName.Text = unitBody.Name;
		}
	}

	private void SetToggle(GameObject client, string method, object data)
	{
		if (this.UnitToggle != null)
		{
			this.UnitToggle.OnSwitchObject = client;
			this.UnitToggle.OnSwitchMethod = method;
			this.UnitToggle.OnSwitchDataObject = data;
		}
	}
}
