/*
 * One slot of the unit equipment panel: the slot type's icon when empty, else the icon of the item
 * it holds with the item's tooltip. A double click on it asks the client (OnAutoUnassignCB) to empty
 * the slots of its name; DropHighlight marks it as a drop target while an item is dragged.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// Gui element of one equipment slot of a unit design, bound to that slot.
/// </summary>
public class EquipmentGuiSlot : MonoBehaviour
{
	public AgePrimitiveImage SlotImage;

	public AgePrimitiveImage ItemImage;

	public AgeControlButton SlotButton;

	public AgeTransform DropHighlight;

	public AgeTransform AgeTransform
	{
		get
		{
			return base.GetComponent<AgeTransform>();
		}
	}

	/// <summary>
	/// The slot as it stood at the last RefreshContent (name, type and the item it holds).
	/// </summary>
	public UnitEquipmentSet.Slot EquipementSlot { get; private set; }

	public void RefreshContent(Empire empire, UnitEquipmentSet unitEquipmentSet, int slotIndex, GameObject client)
	{
		this.EquipementSlot = unitEquipmentSet.Slots[slotIndex];
		IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
		GuiElement guiElement;
		Texture2D image;
		if (guiPanelHelper.TryGetGuiElement(this.EquipementSlot.SlotType, out guiElement) && guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
		{
			this.SlotImage.Image = image;
		}
		ItemDefinition itemDefinition = null;
		if (!string.IsNullOrEmpty(this.EquipementSlot.ItemName))
		{
			// Only the part before the first item separator names the definition.
			string itemName = this.EquipementSlot.ItemName.ToString().Split(DepartmentOfDefense.ItemSeparators)[0];
			itemDefinition = Databases.GetDatabase<ItemDefinition>(false).GetValue(itemName);
		}
		this.ItemImage.AgeTransform.Visible = false;
		if (itemDefinition != null && guiPanelHelper.TryGetGuiElement(itemDefinition.Name, out guiElement) && guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
		{
			this.ItemImage.Image = image;
			this.ItemImage.AgeTransform.Visible = true;
		}
		this.SlotImage.AgeTransform.Visible = !this.ItemImage.AgeTransform.Visible;
		if (this.AgeTransform.AgeTooltip != null)
		{
			this.AgeTransform.AgeTooltip.Class = (itemDefinition != null) ? itemDefinition.TooltipClass : StaticString.Empty;
			this.AgeTransform.AgeTooltip.Content = (itemDefinition != null) ? itemDefinition.Name.ToString() : ((guiElement != null) ? guiElement.Title : string.Empty);
			this.AgeTransform.AgeTooltip.ClientData = (itemDefinition != null) ? new ConstructibleTooltipData(empire, empire, itemDefinition) : null;
		}
		this.SlotButton.OnDoubleClickMethod = "OnAutoUnassignCB";
		this.SlotButton.OnDoubleClickObject = client;
		this.SlotButton.OnDoubleClickData = this.EquipementSlot.Name;
		this.DropHighlight.Visible = false;
	}

	/// <summary>
	/// A drag that did not start (empty slot) leaves the slot as it was before the press.
	/// </summary>
	private void OnResetInteraction()
	{
		this.DropHighlight.Visible = false;
	}
}
