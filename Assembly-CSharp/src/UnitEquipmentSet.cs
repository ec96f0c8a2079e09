/*
 * An equipment set for a unit: an array of slots, each naming the slot, the item in it and a slot
 * type. The set can be cloned and is saved in a binary format of a count followed by three strings
 * per slot.
 */
using Cyrotor;
using System;
using System.Xml.Serialization;
using System.IO;
using Cyrotor.IO;
using Cyrotor.Extensions;
using Cyrotor.Unity.Xml;

[Serializable]
public class UnitEquipmentSet : IBinarySerializable, ICloneable
{
	[Serializable]
	[ObjectExtension.DumpableStruct]
	public struct Slot
	{
		[XmlIgnore]
		public StaticString Name { get; set; }

		[XmlIgnore]
		public StaticString ItemName { get; set; }

		/// <summary>
		/// Falls back to Name when no separate slot type has been set.
		/// </summary>
		[XmlIgnore]
		public StaticString SlotType
		{
			get
			{
                if (StaticString.IsNullOrEmpty(this.slotType))
				{
					return this.Name;
				}
				return this.slotType;
			}
			set
			{
				this.slotType = value;
			}
		}

		[XmlAttribute("Name")]
		public string XmlSerializableName
		{
			get
			{
				return this.Name;
			}
			set
			{
				this.Name = value;
			}
		}

		[XmlAttribute("ItemName")]
		public string XmlSerializableItemName
		{
			get
			{
				return this.ItemName;
			}
			set
			{
				this.ItemName = value;
			}
		}

		[XmlAttribute("SlotType")]
		public string XmlSerializableSlotType
		{
			get
			{
				return this.SlotType;
			}
			set
			{
				this.SlotType = value;
			}
		}

		private StaticString slotType;
	}

	[XmlElement(Type = typeof(Slot), ElementName = "Slot")]
	public Slot[] Slots;
    public static StaticString AccessoryType = "Accessory";

    /// <summary>
    /// Copies each slot struct into a new array, so replacing a slot in the clone does not affect
    /// this set; a null Slots stays null in the clone.
    /// </summary>
    public object Clone()
	{
		UnitEquipmentSet unitEquipmentSet = new UnitEquipmentSet();
		if (this.Slots != null)
		{
			unitEquipmentSet.Slots = new Slot[this.Slots.Length];
			for (int i = 0; i < unitEquipmentSet.Slots.Length; i++)
			{
				unitEquipmentSet.Slots[i] = this.Slots[i];
			}
		}
		return unitEquipmentSet;
	}

	public void Serialize(BinaryWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		// The layout is an Int32 count, then the Name, ItemName and SlotType strings for each slot
		// in that order; Deserialize reads them in the same order.
		writer.Write((this.Slots != null) ? this.Slots.Length : 0);
		if (this.Slots != null)
		{
			for (int i = 0; i < this.Slots.Length; i++)
			{
				Slot slot = this.Slots[i];
				writer.Write(slot.Name ?? string.Empty);
				writer.Write(slot.ItemName ?? string.Empty);
				// SlotType is written through its getter, so an unset type is saved as Name and
				// comes back as an explicit type.
				writer.Write(slot.SlotType ?? string.Empty);
			}
		}
	}

	public void Deserialize(BinaryReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		int slotCount = reader.ReadInt32();
		// A saved count of zero, including the one written for a null Slots, restores an empty
		// array, not null.
		this.Slots = new Slot[slotCount];
		for (int i = 0; i < slotCount; i++)
		{
			this.Slots[i].Name = reader.ReadString();
			this.Slots[i].ItemName = reader.ReadString();
			this.Slots[i].SlotType = reader.ReadString();
		}
	}
}
