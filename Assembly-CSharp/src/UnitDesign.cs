/*
 * Models one buildable unit type by merging the constructible element's own data with its body
 * definition, its equipment set and its unit rank. The body, equipment set, costs, prerequisites
 * and queue descriptors are each computed on first read and then kept in private fields. Several
 * values depend on the body, so the body is resolved from its database before they are built.
 * Costs add each distinct equipped item once, abilities merge body, rank and level bonuses, and
 * the unit price turns non-instant costs into money through resource converters. ResetCaches and
 * Clone decide which of these cached values are rebuilt afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml;
using UnityEngine;

[Serializable]
public class UnitDesign : DepartmentOfIndustry.ConstructibleElement, IUnitAbilityController, ICloneable, IAttributeFeatureProvider, IBattleActionProvider, IEquipmentProvider, IImageFeatureProvider, IPropertyEffectFeatureProvider, ITitleFeatureProvider
{
    /// <summary>
    /// Both constructors write this into Category and TooltipClass.
    /// </summary>
    public static readonly string ReadOnlyCategory = "UnitDesign";

    public static readonly string ReadOnlyDefaultClass = "ClassUnit";

    public static readonly StaticString TagSettler = new StaticString("Settler");

    /// <summary>
    /// Merged cost cache, built by Costs only when no XML costs are set. ResetCaches and Clone both
    /// set it to null.
    /// </summary>
    private IConstructionCost[] costs;

    /// <summary>
    /// Merged queue descriptor cache, filled on the first read of ConstructionQueueDescriptors.
    /// Neither ResetCaches nor Clone clears it.
    /// </summary>
    private SimulationDescriptor[] unitDesignConstructionQueueDescriptors;

    /// <summary>
    /// Backing field for UnitEquipmentSet. Clone copies it deeply, so a clone's slot edits do not
    /// reach the source design.
    /// </summary>
    private UnitEquipmentSet equipmentSet;

    private Prerequisite[] prerequisites;

    /// <summary>
    /// Filled from the body database on first access of UnitBodyDefinition. While the lookup
    /// returns null, it is retried on every access.
    /// </summary>
    private UnitBodyDefinition unitBodyDefinition;

    /// <summary>
    /// When this is non-empty, it takes priority over every other source in LocalizedName.
    /// </summary>
    private string userDefinedName;

    /// <summary>
    /// XmlSerializer needs a public parameterless constructor, so this one sets the same defaults
    /// as the named constructor but leaves Name unset. A ModelRevision of 0 makes Title show no
    /// revision number.
    /// </summary>
    public UnitDesign()
    {
        this.Category = ReadOnlyCategory;
        this.DefaultClass = ReadOnlyDefaultClass;
        this.TooltipClass = ReadOnlyCategory;
        this.Hidden = false;
        this.ModelRevision = 0u;
    }

    public UnitDesign(StaticString name)
    {
        this.Name = name;
        this.Category = ReadOnlyCategory;
        this.DefaultClass = ReadOnlyDefaultClass;
        this.TooltipClass = ReadOnlyCategory;
        this.Hidden = false;
        this.ModelRevision = 0u;
    }

    ~UnitDesign()
    {
    }

    /// <summary>
    /// Returns the body's first battle action user reference. It returns null if the body, its
    /// battle parameters or the reference array is missing, or if the array is empty.
    /// </summary>
    [XmlIgnore]
    XmlNamedReference IBattleActionProvider.BattleActionName
    {
        get
        {
            if (this.UnitBodyDefinition != null && this.UnitBodyDefinition.UnitBodyBattleParameters != null && this.UnitBodyDefinition.UnitBodyBattleParameters.BattleActionUserReferences != null && this.UnitBodyDefinition.UnitBodyBattleParameters.BattleActionUserReferences.Length > 0)
            {
                return this.UnitBodyDefinition.UnitBodyBattleParameters.BattleActionUserReferences[0];
            }

            return null;
        }
    }

    /// <summary>
    /// Searches three sources in order and returns on the first match: body abilities, then rank
    /// abilities, then rank level bonuses. A level below zero matches any level. For example, if
    /// the body has ability A at level 2, then level -1 or 2 returns true, while level 1 skips it
    /// and keeps searching.
    /// </summary>
    public virtual bool CheckUnitAbility(StaticString unitAbilityName, int level = -1)
    {
        if (this.UnitBodyDefinition == null)
        {
            return false;
        }

        if (this.UnitBodyDefinition.UnitAbilities != null)
        {
            for (int i = 0; i < this.UnitBodyDefinition.UnitAbilities.Length; i++)
            {
                if (this.UnitBodyDefinition.UnitAbilities[i].Name == unitAbilityName)
                {
                    if (level < 0 || level == this.UnitBodyDefinition.UnitAbilities[i].Level)
                    {
                        return true;
                    }
                }
            }
        }

        // The rank comes from the body's UnitRankReference, not from this design's own
        // UnitRankReference property.
        IDatabase<UnitRank> database = Databases.GetDatabase<UnitRank>();
        UnitRank value = database.GetValue(this.UnitBodyDefinition.UnitRankReference);
        if (value != null)
        {
            if (value.UnitAbilities != null)
            {
                for (int i = 0; i < value.UnitAbilities.Length; i++)
                {
                    if (value.UnitAbilities[i].Name == unitAbilityName)
                    {
                        if (level < 0 || level == value.UnitAbilities[i].Level)
                        {
                            return true;
                        }
                    }
                }
            }

            // The level stays at 0, so only bonuses whose Level is at most 0 are checked. For
            // example, a bonus at Level 1 is skipped.
            int currentLevel = 0;
            if (value.UnitLevelBonuses != null)
            {
                for (int i = 0; i < value.UnitLevelBonuses.Length; i++)
                {
                    if (value.UnitLevelBonuses[i].Level <= currentLevel)
                    {
                        for (int j = 0; j < value.UnitLevelBonuses[i].UnitAbilityReferences.Length; j++)
                        {
                            if (value.UnitLevelBonuses[i].UnitAbilityReferences[j].Name == unitAbilityName)
                            {
                                if (level < 0 || level == value.UnitLevelBonuses[i].UnitAbilityReferences[j].Level)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns null when there is no body. Body abilities and rank abilities are appended without
    /// removing duplicates. Level bonuses are then merged by name, as described below, so the
    /// result can differ from the matches that CheckUnitAbility would find.
    /// </summary>
    public virtual UnitAbilityReference[] GetAbilities()
    {
        if (this.UnitBodyDefinition == null)
        {
            return null;
        }

        var unitAbilityReferences = new List<UnitAbilityReference>();
        if (this.UnitBodyDefinition.UnitAbilities != null)
        {
            unitAbilityReferences.AddRange(this.UnitBodyDefinition.UnitAbilities);
        }

        var unitRankDatabase = Databases.GetDatabase<UnitRank>();
        var unitRank = unitRankDatabase.GetValue(this.UnitBodyDefinition.UnitRankReference);
        if (unitRank != null)
        {
            if (unitRank.UnitAbilities != null)
            {
                unitAbilityReferences.AddRange(unitRank.UnitAbilities);
            }

            // As in CheckUnitAbility, the level is fixed at 0, so only bonuses at Level 0 or below
            // are merged.
            int unitLevel = 0;
            if (unitRank.UnitLevelBonuses != null)
            {
                for (int i = 0; i < unitRank.UnitLevelBonuses.Length; i++)
                {
                    if (unitRank.UnitLevelBonuses[i].Level <= unitLevel)
                    {
                        for (int abilityIndex = 0; abilityIndex < unitRank.UnitLevelBonuses[i].UnitAbilityReferences.Length; abilityIndex++)
                        {
                            // Matches on name only, taking the first entry with that name if
                            // duplicates came from the body and the rank.
                            int findIndex = unitAbilityReferences.FindIndex(match => match.Name == (unitRank.UnitLevelBonuses[i].UnitAbilityReferences[abilityIndex]).Name);
                            if (findIndex >= 0)
                            {
                                // A bonus replaces an entry only when it has a higher level. For
                                // example, body A at level 1 plus bonus A at level 2 gives A at
                                // level 2, but a bonus A at level 0 leaves level 1 in place. A
                                // bonus for a name not yet present is appended.
                                if (unitAbilityReferences[findIndex].Level < unitRank.UnitLevelBonuses[i].UnitAbilityReferences[abilityIndex].Level)
                                {
                                    unitAbilityReferences[findIndex] = unitRank.UnitLevelBonuses[i].UnitAbilityReferences[abilityIndex];
                                }
                            }
                            else
                            {
                                unitAbilityReferences.Add(unitRank.UnitLevelBonuses[i].UnitAbilityReferences[abilityIndex]);
                            }
                        }
                    }
                }
            }
        }

        return unitAbilityReferences.ToArray();
    }

    [XmlIgnore]
    public SimulationObjectWrapper Context { get; set; }

    /// <summary>
    /// Returns 0 when no Context is set. Otherwise it refreshes the context before reading, so the
    /// property value reflects its current state.
    /// </summary>
    public float GetAttributeValue(StaticString attributeName)
    {
        if (this.Context == null)
        {
            return 0f;
        }

        this.Context.Refresh(true);

        return this.Context.GetPropertyValue(attributeName);
    }

    public SimulationObject GetSimulationObject()
    {
        return this.Context;
    }

    /// <summary>
    /// Adds the body's modifier to this design's own modifier. For example, 0.5 plus a body value
    /// of 0.2 reads as 0.7. The setter stores only the design's part, so reading after setting 0.5
    /// still gives 0.7.
    /// </summary>
    [XmlElement]
    public override float BuyoutCostModifier
    {
        get
        {
            UnitBodyDefinition baseBodyDefinition = this.UnitBodyDefinition;
            if (baseBodyDefinition != null)
            {
                return base.BuyoutCostModifier + baseBodyDefinition.BuyoutCostModifier;
            }

            return base.BuyoutCostModifier;
        }
        set
        {
            base.BuyoutCostModifier = value;
        }
    }

    /// <summary>
    /// When XmlSerializableCosts has entries, the base costs are returned unchanged. Otherwise the
    /// result merges the base costs, the body costs and the costs of each distinct equipped item,
    /// and caches the result until ResetCaches or Clone.
    /// </summary>
    [XmlIgnore]
    public override IConstructionCost[] Costs
    {
        get
        {
            if (this.XmlSerializableCosts == null || this.XmlSerializableCosts.Length == 0)
            {
                if (costs == null)
                {
                    List<IConstructionCost> tempConstructionCosts = new List<IConstructionCost>();

                    AddCosts(base.Costs, ref tempConstructionCosts);

                    if (this.UnitBodyDefinition != null)
                    {
                        AddCosts(this.UnitBodyDefinition.Costs, ref tempConstructionCosts);
                    }

                    if (this.UnitEquipmentSet != null && this.UnitEquipmentSet.Slots != null)
                    {
                        // count equipement only once
                        List<StaticString> countedItemNames = new List<StaticString>(this.UnitEquipmentSet.Slots.Length);
                        IDatabase<ItemDefinition> database = Databases.GetDatabase<ItemDefinition>();
                        for (int index = 0; index < this.UnitEquipmentSet.Slots.Length; index++)
                        {
                            UnitEquipmentSet.Slot slot = this.UnitEquipmentSet.Slots[index];
                            // The duplicate check uses the full slot item name, but the database
                            // lookup uses only the text before the first separator. Two slots with
                            // the same full name add the cost once.
                            if (!countedItemNames.Contains(slot.ItemName))
                            {
                                ItemDefinition itemDefinition;
                                StaticString s = slot.ItemName.ToString().Split(DepartmentOfDefense.ItemSeparators)[0];
                                // Items missing from the database, or without costs, are not added
                                // to the list. A later slot with the same name therefore repeats
                                // the lookup and is skipped again.
                                if (!database.TryGetValue(s, out itemDefinition))
                                {
                                    continue;
                                }

                                if (itemDefinition.Costs == null)
                                {
                                    continue;
                                }

                                countedItemNames.Add(slot.ItemName);
                                AddCosts(itemDefinition.Costs, ref tempConstructionCosts);
                            }
                        }
                    }

                    costs = tempConstructionCosts.ToArray();
                }

                return costs;
            }

            return base.Costs;
        }
    }

    /// <summary>
    /// Base reductions come first, then the body's. Entries are not deduplicated, and the result is
    /// rebuilt on every read.
    /// </summary>
    public override CostReductionReference[] CostReductionReferences
    {
        get
        {
            var goodBonuses = new List<CostReductionReference>();
            goodBonuses.AddRange(base.CostReductionReferences);
            if (this.UnitBodyDefinition != null)
            {
                goodBonuses.AddRange(this.UnitBodyDefinition.CostReductionReferences);
            }

            return goodBonuses.ToArray();
        }
    }

    /// <summary>
    /// Reads the backing field rather than the property, so this returns null until something has
    /// resolved the body through UnitBodyDefinition.
    /// </summary>
    [XmlIgnore]
    public virtual UnitEquipmentSet DefaultUnitEquipmentSet
    {
        get
        {
            if (this.unitBodyDefinition != null)
            {
                return this.unitBodyDefinition.UnitEquipmentSet;
            }

            return null;
        }
    }

    /// <summary>
    /// Base descriptors come first, then the body's. Either source may be null and is then skipped.
    /// The result is built once and kept.
    /// </summary>
    [XmlIgnore]
    public override SimulationDescriptor[] ConstructionQueueDescriptors
    {
        get
        {
            if (this.unitDesignConstructionQueueDescriptors == null)
            {
                List<SimulationDescriptor> result = new List<SimulationDescriptor>();
                SimulationDescriptor[] descriptors = base.ConstructionQueueDescriptors;
                if (descriptors != null)
                {
                    result.AddRange(descriptors);
                }

                if (this.UnitBodyDefinition != null)
                {
                    descriptors = this.UnitBodyDefinition.ConstructionQueueDescriptors;
                    if (descriptors != null)
                    {
                        result.AddRange(descriptors);
                    }
                }

                this.unitDesignConstructionQueueDescriptors = result.ToArray();
            }

            return this.unitDesignConstructionQueueDescriptors;
        }
    }

    [XmlAttribute]
    public bool Hidden { get; set; }

    /// <summary>
    /// Tries three sources in order: the user-defined name, then the localized title of the GUI
    /// element registered under the body's name, then the design's Name.
    /// </summary>
    [XmlIgnore]
    public string LocalizedName
    {
        get
        {
            if (!string.IsNullOrEmpty(this.userDefinedName))
            {
                return this.userDefinedName;
            }

            if (this.UnitBodyDefinition != null)
            {
                IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
                GuiElement guiElement;
                if (guiPanelHelper.TryGetGuiElement(this.UnitBodyDefinition.Name, out guiElement))
                {
                    return AgeLocalizer.Instance.LocalizeString(guiElement.Title);
                }
            }

            return this.Name;
        }
    }

    [XmlAttribute]
    public ulong Barcode { get; set; }

    [XmlAttribute]
    public uint Model { get; set; }

    [XmlAttribute]
    public uint ModelRevision { get; set; }

    /// <summary>
    /// Uses the same format as ToString. For example, Name "Archers", Model 3 and ModelRevision 1
    /// give "Archers#3.1".
    /// </summary>
    public StaticString FullName
    {
        get
        {
            return new StaticString(string.Format("{0}#{1}.{2}", this.Name, this.Model, this.ModelRevision));
        }
    }

    /// <summary>
    /// Base prerequisites come first, then the body's design prerequisites. The result is cached
    /// until ResetCaches, while Clone keeps sharing the cached array.
    /// </summary>
    public override Prerequisite[] Prerequisites
    {
        get
        {
            if (this.prerequisites == null)
            {
                List<Prerequisite> prerequisiteList = new List<Prerequisite>();

                if (base.Prerequisites != null)
                {
                    prerequisiteList.AddRange(base.Prerequisites);
                }

                if (this.UnitBodyDefinition != null && this.UnitBodyDefinition.UnitDesignPrerequisites != null && this.UnitBodyDefinition.UnitDesignPrerequisites.Length > 0)
                {
                    prerequisiteList.AddRange(this.UnitBodyDefinition.UnitDesignPrerequisites);
                }

                this.prerequisites = prerequisiteList.ToArray();
            }

            return this.prerequisites;
        }
    }

    /// <summary>
    /// While a body exists its SubCategory is returned, so a value written through the setter only
    /// shows up when the body is missing.
    /// </summary>
    [XmlIgnore]
    public override StaticString SubCategory
    {
        get
        {
            if (this.UnitBodyDefinition != null)
            {
                return this.UnitBodyDefinition.SubCategory;
            }

            return base.SubCategory;
        }

        protected set
        {
            base.SubCategory = value;
        }
    }

    /// <summary>
    /// The displayed number is the revision plus one. Revision 0 gives only the name, and revision
    /// 1 gives "Name 2".
    /// </summary>
    public string Title
    {
        get
        {
            if (this.ModelRevision > 0)
            {
                return this.LocalizedName + " " + (this.ModelRevision + 1).ToString();
            }

            return this.LocalizedName;
        }
    }

    [XmlIgnore]
    public UnitBodyDefinition UnitBodyDefinition
    {
        get
        {
            if (this.unitBodyDefinition == null)
            {
                IDatabase<UnitBodyDefinition> database = Databases.GetDatabase<UnitBodyDefinition>();
                this.unitBodyDefinition = database.GetValue(this.UnitBodyDefinitionReference);
            }

            return this.unitBodyDefinition;
        }
    }

    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "UnitBodyDefinitionReference")]
    public XmlNamedReference UnitBodyDefinitionReference { get; set; }

    /// <summary>
    /// Chooses its first value from three sources in order: a clone of the XML set if that set has
    /// slots, then a clone of the body's default set, then an empty set with zero slots. Cloning
    /// keeps later slot edits out of the XML data and the body definition.
    /// </summary>
    [XmlIgnore]
    public UnitEquipmentSet UnitEquipmentSet
    {
        get
        {
            if (this.equipmentSet == null)
            {
                if (this.XmlSerializableUnitEquipmentSet != null && this.XmlSerializableUnitEquipmentSet.Slots != null)
                {
                    this.equipmentSet = (UnitEquipmentSet)this.XmlSerializableUnitEquipmentSet.Clone();
                }
                else if (this.UnitBodyDefinition != null && this.UnitBodyDefinition.UnitEquipmentSet != null)
                {
                    this.equipmentSet = (UnitEquipmentSet)this.UnitBodyDefinition.UnitEquipmentSet.Clone();
                }
                else
                {
                    this.equipmentSet = new UnitEquipmentSet();
                    this.equipmentSet.Slots = new UnitEquipmentSet.Slot[0];
                }
            }

            return this.equipmentSet;
        }

        // Replacing the set does not clear the costs cache, so call ResetCaches for Costs to count
        // the new slots. Setting null makes the next read rebuild the set from the sources above.
        set
        {
            this.equipmentSet = value;
        }
    }

    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "UnitRankReference")]
    public XmlNamedReference UnitRankReference { get; set; }

    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "UnlockUnitRankReference")]
    public XmlNamedReference[] UnlockedUnitRankReferences { get; set; }

    [XmlElement(ElementName = "UserDefinedName")]
    public string UserDefinedName
    {
        get
        {
            return this.userDefinedName;
        }

        set
        {
            this.userDefinedName = value;
        }
    }

    [XmlElement(Type = typeof(UnitEquipmentSet), ElementName = "UnitEquipmentSet")]
    public UnitEquipmentSet XmlSerializableUnitEquipmentSet { get; set; }

    /// <summary>
    /// Returns false only when the converter database is missing, or the design or its costs are
    /// null. An empty cost array returns true with a price of 0.
    /// </summary>
    public static bool TryGetUnitPrice(UnitDesign unitDesign, out float unitPrice)
    {
        unitPrice = 0f;

        IDatabase<ResourceConverterDefinition> database = Databases.GetDatabase<ResourceConverterDefinition>();

        if (database == null)
        {
            return false;
        }

        if (unitDesign == null || unitDesign.Costs == null)
        {
            return false;
        }

        for (int i = 0; i < unitDesign.Costs.Length; i++)
        {
            if (unitDesign.Costs[i].Instant)
            {
                continue;
            }

            // Instant costs were skipped above. Each remaining cost is multiplied by the first
            // converter to EmpireMoney that has a modifier, or counts at face value if there is
            // none. For example, 30 with modifier 2 plus 10 without a converter gives 70.
            float unitCost = unitDesign.Costs[i].GetValue();
            ResourceConverterDefinition resourceConverterDefinition;
            if (database.TryGetValue(unitDesign.Costs[i].ResourceName, out resourceConverterDefinition))
            {
                ResourceConverterDefinition.ToConverter toConverter = null;
                for (int j = 0; j < resourceConverterDefinition.ToConverters.Length; j++)
                {
                    if (resourceConverterDefinition.ToConverters[j].To == DepartmentOfTheTreasury.Resources.EmpireMoney && resourceConverterDefinition.ToConverters[j].Modifier != null)
                    {
                        toConverter = resourceConverterDefinition.ToConverters[j];
                        unitCost *= toConverter.Modifier.Value;
                        break;
                    }
                }
            }

            unitPrice += unitCost;
        }

        return true;
    }

    /// <summary>
    /// The memberwise copy shares the body, the prerequisites and descriptor caches and other
    /// references with the source. The barcode is zeroed, the equipment set is copied deeply, and
    /// the costs cache is cleared, so the clone recomputes its costs from its own equipment.
    /// </summary>
    public object Clone()
    {
        UnitDesign unitDesign = (UnitDesign)this.MemberwiseClone();
        unitDesign.Barcode = 0uL;
        unitDesign.equipmentSet = this.equipmentSet != null ? (UnitEquipmentSet)this.equipmentSet.Clone() : null;
        unitDesign.costs = null;
        return unitDesign;
    }

    /// <summary>
    /// Only costs and prerequisites are rebuilt on their next read. The equipment set, the queue
    /// descriptors and the resolved body stay as they are.
    /// </summary>
    public void ResetCaches()
    {
        this.costs = null;
        this.prerequisites = null;
    }

    public override string ToString()
    {
        return string.Format("{0}#{1}.{2}", this.Name, this.Model, this.ModelRevision);
    }

    /// <summary>
    /// Looks up the GUI element by the body reference and picks the icon for the given size. It
    /// returns true as soon as the element is found, with the texture set to whatever
    /// FindDynamicTexture returns.
    /// </summary>
    public bool TryGetTextureFromIcon(StaticString size, out Texture2D texture)
    {
        IGuiService guiService = Services.GetService<IGuiService>();
        GuiElement guiElement;
        if (guiService.GuiPanelHelper.TryGetGuiElement(this.UnitBodyDefinitionReference, out guiElement))
        {
            texture = AgeManager.Instance.FindDynamicTexture(guiElement.Icons[size], false);
            return true;
        }

        texture = null;
        return false;
    }
}
