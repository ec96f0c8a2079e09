/*
 * The forge of the unit inspection panel: the items the empire may build (prerequisites met, not
 * hidden) that fit one of the slot types of the shown unit design (Show takes the UnitDesign).
 * Dragging an item from the forge shows it in the drag panel and tells the DragReceiver (the unit
 * equipment panel) through OnForgeDragStartedCB(item) and OnForgeDragCompletedCB.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using UnityEngine;

/// <summary>
/// List of the items that can be equipped on the inspected unit design.
/// </summary>
public class ForgePanel : GuiPanel
{
	public AgeTransform ItemsTable;
	public Transform ItemPrefab;

	/// <summary>
	/// The panel that receives the forge's drag messages.
	/// </summary>
	public GameObject DragReceiver;

	private Empire empire;
	private UnitDesign unitDesign;
	private List<ItemDefinition> items = new List<ItemDefinition>();

	public void Bind(Empire empire)
	{
		this.empire = empire;
	}

	public void Unbind()
	{
		this.empire = null;
		this.unitDesign = null;
		this.items.Clear();
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		this.items.Clear();
		if (this.empire != null && this.unitDesign != null)
		{
			IDatabase<ItemDefinition> database = Databases.GetDatabase<ItemDefinition>(false);
			foreach (ItemDefinition item in database)
			{
				if (!item.Hidden && this.FitsDesign(item) && DepartmentOfTheTreasury.CheckConstructiblePrerequisites(this.empire, item, new string[] { "Prerequisite" }))
				{
					this.items.Add(item);
				}
			}
		}
		this.ItemsTable.ReserveChildren(this.items.Count, this.ItemPrefab, "Item");
		this.ItemsTable.RefreshChildrenIList<ItemDefinition>(this.items, this.RefreshItem, true, true);
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.unitDesign = (parameters.Length > 0) ? (parameters[0] as UnitDesign) : null;
		this.RefreshContent();
	}

	private bool FitsDesign(ItemDefinition item)
	{
		for (int i = 0; i < item.Slots.Length; i++)
		{
			for (int j = 0; j < this.unitDesign.UnitEquipmentSet.Slots.Length; j++)
			{
				if (this.unitDesign.UnitEquipmentSet.Slots[j].SlotType == item.Slots[i].SlotType)
				{
					return true;
				}
			}
		}
		return false;
	}

	private void RefreshItem(AgeTransform tableItem, ItemDefinition item, int index)
	{
		AgeTooltip tooltip = tableItem.AgeTooltip;
		if (tooltip != null)
		{
			tooltip.ClientData = item;
		}
		AgeControlButton button = tableItem.GetComponent<AgeControlButton>();
		button.OnActivateMethod = "OnItemDragStartedCB";
		button.OnActivateObject = base.gameObject;
		button.OnActivateData = item.Name;
	}

	private void OnItemDragStartedCB(GameObject obj)
	{
		ItemDefinition item = this.items.Find((ItemDefinition candidate) => candidate.Name == obj.GetComponent<AgeControlButton>().OnActivateData);
		if (item == null)
		{
			return;
		}
		base.GuiService.GetGuiPanel<ImageDragPanel>().Show(item);
		if (this.DragReceiver != null)
		{
			this.DragReceiver.SendMessage("OnForgeDragStartedCB", item, SendMessageOptions.DontRequireReceiver);
		}
	}

	private void OnItemDragCompletedCB(GameObject obj)
	{
		if (this.DragReceiver != null)
		{
			this.DragReceiver.SendMessage("OnForgeDragCompletedCB", SendMessageOptions.DontRequireReceiver);
		}
		base.GuiService.GetGuiPanel<ImageDragPanel>().Hide(true);
	}
}
