/*
 * Defines an equippable item read from XML: its slots, abilities, audio id, base name and hidden
 * flag. Each Slot keeps its XML-bound prerequisite and descriptor arrays separate from working
 * copies, so merging can grow the working arrays. The item's effective Slots are built once, on
 * first read, from its own XML slots plus the slots of every item it inherits from. Slots that
 * share a primary slot type are merged, and the result is cached.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor.Unity.Xml;
using System.Collections.Generic;

public class ItemDefinition : ConstructibleElement, IUnitAbilityController
{

    [Serializable]
    public struct Slot
    {
        /// <summary>
        /// Setting this from XML also fills the working array with a copy; a null value leaves an
        /// empty working array rather than null.
        /// </summary>
        [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
        public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences
        {
            get
            {
                return this.xmlSerializableSimulationDescriptorReferences;
            }
            set
            {
                this.xmlSerializableSimulationDescriptorReferences = value;
                if (this.xmlSerializableSimulationDescriptorReferences != null)
                {
                    this.simulationDescriptorReferences = new SimulationDescriptorReference[this.xmlSerializableSimulationDescriptorReferences.Length];
                    Array.Copy(this.xmlSerializableSimulationDescriptorReferences, this.simulationDescriptorReferences, this.xmlSerializableSimulationDescriptorReferences.Length);
                }
                else
                {
                    this.simulationDescriptorReferences = new SimulationDescriptorReference[0];
                }
            }
        }

        /// <summary>
        /// Working array that game code reads and MergeSlot grows; it is separate from the
        /// XML-bound array.
        /// </summary>
        [XmlIgnore]
        public SimulationDescriptorReference[] SimulationDescriptorReferences
        {
            get
            {
                return this.simulationDescriptorReferences;
            }
        }

        /// <summary>
        /// The primary type is the first entry of SlotTypes, or empty when there are none;
        /// inheritance matches slots on this value only.
        /// </summary>
        [XmlIgnore]
        public StaticString SlotType
        {
            get
            {
                if (this.SlotTypes == null)
                {
                    return string.Empty;
                }
                if (this.SlotTypes.Length == 0)
                {
                    return string.Empty;
                }
                return this.SlotTypes[0];
            }
        }

        [XmlIgnore]
        public StaticString[] SlotTypes { get; set; }

        [XmlElement(Type = typeof(SimulationPathPrerequisite), ElementName = "SimulationPathPrerequisite")]
        public SimulationPathPrerequisite[] XmlSerializableSimulationPathPrerequisites
        {
            get
            {
                return this.xmlSerializableSimulationPathPrerequisites;
            }
            set
            {
                this.xmlSerializableSimulationPathPrerequisites = value;
                if (this.xmlSerializableSimulationPathPrerequisites != null)
                {
                    this.simulationPathPrerequisites = new SimulationPathPrerequisite[this.xmlSerializableSimulationPathPrerequisites.Length];
                    Array.Copy(this.xmlSerializableSimulationPathPrerequisites, this.simulationPathPrerequisites, this.xmlSerializableSimulationPathPrerequisites.Length);
                }
                else
                {
                    this.simulationPathPrerequisites = new SimulationPathPrerequisite[0];
                }
            }
        }

        [XmlIgnore]
        public SimulationPathPrerequisite[] SimulationPathPrerequisites
        {
            get
            {
                return this.simulationPathPrerequisites;
            }
        }

        /// <summary>
        /// Written as the slot types joined with semicolons, and read back by splitting on
        /// Cyrotor.StringHelper.Separators into one StaticString per part.
        /// </summary>
        [XmlAttribute("Name")]
        public string XmlSerializableName
        {
            get
            {
                return StaticString.Join(";", this.SlotTypes);
            }
            set
            {
                string[] slotTypeNames = value.Split(Cyrotor.StringHelper.Separators);
                this.SlotTypes = new StaticString[slotTypeNames.Length];
                if (slotTypeNames.Length > 0)
                {
                    for (int i = 0; i < slotTypeNames.Length; i++)
                    {
                        this.SlotTypes[i] = slotTypeNames[i];
                    }
                }
            }
        }

        /// <summary>
        /// Appends the parent's prerequisites and descriptor references after this slot's own by
        /// growing the working arrays; the XML-bound arrays are untouched. Because Slot is a
        /// struct, the caller must store the modified copy back.
        /// </summary>
        public void MergeSlot(Slot parentSlot)
        {
            if (parentSlot.SimulationPathPrerequisites != null && parentSlot.SimulationPathPrerequisites.Length > 0)
            {
                int prerequisiteCount = this.simulationPathPrerequisites.Length;
                Array.Resize<SimulationPathPrerequisite>(ref this.simulationPathPrerequisites, prerequisiteCount + parentSlot.SimulationPathPrerequisites.Length);
                Array.Copy(parentSlot.SimulationPathPrerequisites, 0, this.simulationPathPrerequisites, prerequisiteCount, parentSlot.SimulationPathPrerequisites.Length);
            }
            if (parentSlot.SimulationDescriptorReferences != null && parentSlot.SimulationDescriptorReferences.Length > 0)
            {
                int descriptorReferenceCount = this.simulationDescriptorReferences.Length;
                Array.Resize<SimulationDescriptorReference>(ref this.simulationDescriptorReferences, descriptorReferenceCount + parentSlot.SimulationDescriptorReferences.Length);
                Array.Copy(parentSlot.SimulationDescriptorReferences, 0, this.simulationDescriptorReferences, descriptorReferenceCount, parentSlot.SimulationDescriptorReferences.Length);
            }
        }

        private SimulationDescriptorReference[] simulationDescriptorReferences;

        private SimulationPathPrerequisite[] simulationPathPrerequisites;

        private SimulationDescriptorReference[] xmlSerializableSimulationDescriptorReferences;

        private SimulationPathPrerequisite[] xmlSerializableSimulationPathPrerequisites;
    }

    /// <summary>
    /// Resolved on first read and cached in slots, so later changes to XmlSerializableSlots or to
    /// parent items are not reflected.
    /// </summary>
    [XmlIgnore]
    public Slot[] Slots
    {
        get
        {
            return this.GetInheritSlots(ref this.slots);
        }
    }

    [XmlAttribute]
    public bool Hidden { get; set; }

    [XmlAttribute("BaseName")]
    public string XmlSerializableBaseName
    {
        get
        {
            return BaseName;
        }
        set
        {
            BaseName = value;
        }
    }

    [XmlIgnore]
    public StaticString BaseName { get; set; }

    [XmlAttribute]
    public string AudioID { get; set; }

    [XmlElement(Type = typeof(UnitAbilityReference), ElementName = "UnitAbilityReference")]
    public UnitAbilityReference[] AbilityReferences { get; set; }

    [XmlElement(Type = typeof(Slot), ElementName = "Slot")]
    public Slot[] XmlSerializableSlots { get; set; }

    public static StaticString ReadOnlyCategory = "ItemDefinition";

    public ItemDefinition()
    {
        // Category and tooltip class are both ItemDefinition, and the default class is ClassUnit.
        this.TooltipClass = ItemDefinition.ReadOnlyCategory;
        this.Category = ItemDefinition.ReadOnlyCategory;
        this.DefaultClass = "ClassUnit";
    }
    
    public UnitAbilityReference[] GetAbilities()
    {
        // Returns null, not an empty array, when the item has no abilities.
        if (this.AbilityReferences == null)
        {
            return null;
        }
        return this.AbilityReferences;
    }

    /// <summary>
    /// A negative level matches any level. Level -1 matches an ability by name alone, while level 2
    /// also needs the ability's Level to be 2.
    /// </summary>
    public bool CheckUnitAbility(StaticString unitAbilityName, int level = -1)
    {
        if (this.AbilityReferences == null)
        {
            return false;
        }
        for (int i = 0; i < this.AbilityReferences.Length; i++)
        {
            if (this.AbilityReferences[i].Name == unitAbilityName)
            {
                if (level < 0 || level == this.AbilityReferences[i].Level)
                {
                    return true;
                }
            }
        }
        return false;
    }
    private Slot[] GetInheritSlots(ref Slot[] array)
    {
        // A non-null array is the cache from an earlier call and is returned unchanged.
        if (array != null)
        {
            return array;
        }
        List<Slot> inheritedSlots = new List<Slot>();
        if (this.XmlSerializableSlots != null)
        {
            // The item's own slots come first and keep their order.
            inheritedSlots.AddRange(this.XmlSerializableSlots);
        }
        if (this.ConstructibleElementReferencesToInheritFrom != null)
        {
            // Parent references not found in the item database are skipped.
            IDatabase<ItemDefinition> database = Databases.GetDatabase<ItemDefinition>(false);
            for (int l = 0; l < this.ConstructibleElementReferencesToInheritFrom.Length; l++)
            {
                XmlNamedReference xmlNamedReference = this.ConstructibleElementReferencesToInheritFrom[l];
                ItemDefinition itemDefinition;
                if (!database.TryGetValue(xmlNamedReference, out itemDefinition))
                {
                    continue;
                }
                // Reading the parent's Slots first resolves and caches the parent's own
                // inheritance, so slots from several generations are merged in.
                Slot[] slots = itemDefinition.Slots;
                if (slots != null)
                {
                    foreach (Slot parentSlot in slots)
                    {
                        // A parent slot merges into the first own slot with the same primary type,
                        // or is appended if there is none. For example, own slot A and parent
                        // slots A and B give two slots: A holding both sets of prerequisites and
                        // descriptors, then B.
                        int matchingSlotIndex = inheritedSlots.FindIndex((Slot slot) => slot.SlotType == parentSlot.SlotType);
                        if (matchingSlotIndex >= 0)
                        {
                            // The list holds struct copies, so the slot is taken out, merged and
                            // written back; calling MergeSlot on the list entry directly would change
                            // only a temporary copy.
                            Slot mergedSlot = inheritedSlots[matchingSlotIndex];
                            mergedSlot.MergeSlot(parentSlot);
                            inheritedSlots[matchingSlotIndex] = mergedSlot;
                        }
                        else
                        {
                            inheritedSlots.Add(parentSlot);
                        }
                    }
                }
            }
        }
        // Assigns through the ref parameter so the result is cached in slots.
        array = inheritedSlots.ToArray();
        return array;
    }

    private Slot[] slots;
}
