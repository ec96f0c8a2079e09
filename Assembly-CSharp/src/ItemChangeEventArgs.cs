/*
 * Event data naming an item together with the name and type of the slot involved in an item
 * change.
 */
using System;
using Cyrotor;



public class ItemChangeEventArgs : EventArgs
{
	public ItemChangeEventArgs(StaticString itemName, StaticString slotName, StaticString slotType)
	{
		this.ItemName = itemName;
		this.SlotName = slotName;
		this.SlotType = slotType;
	}

	public StaticString ItemName
	{
		get;
		set;
	}

	public StaticString SlotName
	{
		get;
		set;
	}

	public StaticString SlotType
	{
		get;
		set;
	}
}
