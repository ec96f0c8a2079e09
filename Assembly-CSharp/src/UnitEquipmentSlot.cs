/*
 * A serializable pair that names an item and an equipment slot.
 */
using System;
using Cyrotor;

[Serializable]
public struct UnitEquipmentSlot
{
	public StaticString ItemName;

	public StaticString SlotName;
}
