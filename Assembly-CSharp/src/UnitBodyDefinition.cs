/*
 * Describes a unit body loaded from XML and answers which abilities and attribute values it has.
 * Abilities come from two sources: the body's own list, then the rank named by UnitRankReference,
 * looked up in the UnitRank database on every call. That rank adds its own abilities and those of
 * its level bonuses at level 0 or below. Attribute values come from a unit built from a one-off
 * design that points back at this body; the unit is made on first use and cached in proxy.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml;
using UnityEngine;

[XmlTypeAttribute("UnitBodyDefinition")]
public class UnitBodyDefinition : ConstructibleElement, IUnitAbilityController, IAttributeFeatureProvider
{
    /// <summary>
    /// Unit built on the first GetAttributeValue call and reused for all later calls, so it
    /// reflects the body as it was when first queried.
    /// </summary>
    private Unit proxy;

    public UnitBodyDefinition()
    {
        // The serializer calls this constructor before reading elements, so UnitRankStandard stays
        // the rank only when the XML has no UnitRankReference.
        this.UnitRankReference = new XmlNamedReference(UnitBodyDefinition.ReadOnlyUnitDefaultRank);
        this.TooltipClass = UnitBodyDefinition.ReadOnlyCategory;
        this.Category = UnitBodyDefinition.ReadOnlyCategory;
    }

    public static StaticString ReadOnlyCategory = new StaticString("UnitBody");
    public static StaticString ReadOnlyUnitDefaultRank = new StaticString("UnitRankStandard");

    public float GetAttributeValue(StaticString attributeName)
    {
        if (this.proxy == null)
        {
            // The design name is this body's Name plus a fixed suffix, and its body reference is
            // this body, so the built unit carries only what the body itself grants.
            UnitDesign unitDesignDefinition = new UnitDesign(Name + "#BodyProxy");
            unitDesignDefinition.UnitBodyDefinitionReference = new XmlNamedReference(Name);
            this.proxy = DepartmentOfDefense.CreateUnitByDesign(1, unitDesignDefinition);
        }
        // Every attribute read goes through the cached unit's property value for that name.
        return this.proxy.GetPropertyValue(attributeName);
    }

    /// <summary>
    /// Check the unit body to find an UnitAbility of a given name.
    /// </summary>
    /// <param name="unitAbilityName">The name of the ability.</param>
    /// <param name="level">Optionnal level value.</param>
    /// <returns>True if the body as this ability, false otherwise.</returns>
    public bool CheckUnitAbility(StaticString unitAbilityName, int level = -1)
    {
        // The level filter matches any level when level is negative; otherwise it needs an exact
        // level match, so asking for level 2 does not find a level 1 entry.
        if (this.UnitAbilities != null)
        {
            for (int i = 0; i < this.UnitAbilities.Length; i++)
            {
                if (this.UnitAbilities[i].Name == unitAbilityName && (level < 0 || level == this.UnitAbilities[i].Level))
                {
                    return true;
                }
            }
        }

        // The rank is looked up again on every call; if the reference resolves to nothing, only
        // the body's own abilities are checked.
        var unitRankDatabase = Databases.GetDatabase<UnitRank>(false);
        var unitRank = unitRankDatabase.GetValue(this.UnitRankReference);
        if (unitRank != null)
        {
            if (unitRank.UnitAbilities != null)
            {
                for (int i = 0; i < unitRank.UnitAbilities.Length; i++)
                {
                    if (unitRank.UnitAbilities[i].Name == unitAbilityName && (level < 0 || level == unitRank.UnitAbilities[i].Level))
                    {
                        return true;
                    }
                }
            }
            // Bodies have no level, so only bonuses with Level at or below 0 count; a bonus at
            // level 1 is never searched here.
            int bodyLevel = 0;
            if (unitRank.UnitLevelBonuses != null)
            {
                for (int i = 0; i < unitRank.UnitLevelBonuses.Length; i++)
                {
                    if (unitRank.UnitLevelBonuses[i].Level <= bodyLevel)
                    {
                        for (int j = 0; j < unitRank.UnitLevelBonuses[i].UnitAbilityReferences.Length; j++)
                        {
                            if (unitRank.UnitLevelBonuses[i].UnitAbilityReferences[j].Name == unitAbilityName && (level < 0 || level == unitRank.UnitLevelBonuses[i].UnitAbilityReferences[j].Level))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <returns>All unit's ability references.</returns>
    public UnitAbilityReference[] GetAbilities()
    {
        // The result is the body's abilities, then the rank's abilities, then the level-0 bonus
        // abilities. Only the bonus step merges entries by name.
        var abilities = new List<UnitAbilityReference>();
        if (this.UnitAbilities != null)
        {
            abilities.AddRange(this.UnitAbilities);
        }

        var unitRankDatabase = Databases.GetDatabase<UnitRank>(false);
        UnitRank unitRank = unitRankDatabase.GetValue(this.UnitRankReference);
        if (unitRank != null)
        {
            if (unitRank.UnitAbilities != null)
            {
                // Rank abilities are appended without checking names, so a name held by both the
                // body and the rank appears twice.
                abilities.AddRange(unitRank.UnitAbilities);
            }

            int level = 0; // no level available for bodies
            if (unitRank.UnitLevelBonuses != null)
            {
                for (int levelBonusIndex = 0; levelBonusIndex < unitRank.UnitLevelBonuses.Length; levelBonusIndex++)
                {
                    if (unitRank.UnitLevelBonuses[levelBonusIndex].Level <= level)
                    {
                        for (int abilityIndex = 0; abilityIndex < unitRank.UnitLevelBonuses[levelBonusIndex].UnitAbilityReferences.Length; abilityIndex++)
                        {
                            // A bonus ability whose name is already in the list replaces that
                            // entry only when its level is higher. For example, a body entry at
                            // level 1 followed by a bonus at level 2 leaves one entry at level 2;
                            // a bonus at level 0 leaves the level 1 entry. A new name is appended.
                            int existingIndex = abilities.FindIndex(match => match.Name == unitRank.UnitLevelBonuses[levelBonusIndex].UnitAbilityReferences[abilityIndex].Name);
                            if (existingIndex >= 0)
                            {
                                if (abilities[existingIndex].Level < unitRank.UnitLevelBonuses[levelBonusIndex].UnitAbilityReferences[abilityIndex].Level)
                                {
                                    abilities[existingIndex] = unitRank.UnitLevelBonuses[levelBonusIndex].UnitAbilityReferences[abilityIndex];
                                }
                            }
                            else
                            {
                                abilities.Add(unitRank.UnitLevelBonuses[levelBonusIndex].UnitAbilityReferences[abilityIndex]);
                            }
                        }
                    }
                }
            }
        }
        return abilities.ToArray();
    }

    /// <summary>
    /// The serializer accepts either element name into this one property.
    /// </summary>
    [XmlElementAttribute(Type = typeof(XmlNamedReference), ElementName = "Affinity")]
    [XmlElementAttribute(Type = typeof(XmlNamedReference), ElementName = "FactionAffinity")]
    public XmlNamedReference Affinity { get; set; }

    [XmlElementAttribute(Type = typeof(UnitAbilityReference), ElementName = "UnitAbilityReference")]
    public UnitAbilityReference[] UnitAbilities { get; set; }

    [XmlElementAttribute("UnitBodyBattleParameters")]
    public UnitBodyDefinition.BattleParameters UnitBodyBattleParameters { get; set; }

    [XmlElementAttribute("UnitBodyStance")]
    public UnitBodyStance[] UnitBodyStances { get; set; }

    /// <summary>
    /// Each item element name picks the prerequisite subtype created for the array entry.
    /// </summary>
    [XmlArrayItemAttribute(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
    [XmlArrayItemAttribute(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    [XmlArrayItemAttribute(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    [XmlArrayAttribute("UnitDesignPrerequisites")]
    public Prerequisite[] UnitDesignPrerequisites { get; set; }

    [XmlElementAttribute("UnitEquipmentSet")]
    public UnitEquipmentSet UnitEquipmentSet { get; set; }

    /// <summary>
    /// Named rank that CheckUnitAbility and GetAbilities resolve through the UnitRank database;
    /// defaults to UnitRankStandard in the constructor.
    /// </summary>
    [XmlElementAttribute("UnitRankReference")]
    public XmlNamedReference UnitRankReference { get; set; }

    // Nested type
    public class BattleParameters
    {
        public BattleParameters() {}

        /// <summary>
        /// Lists of named references read from repeated elements; each stays null when its element
        /// is absent.
        /// </summary>
        [XmlElementAttribute("BattleActionUnitReference")]
        public XmlNamedReference[] BattleActionUnitReferences { get; set; }

        [XmlElementAttribute("BattleActionUserReference")]
        public XmlNamedReference[] BattleActionUserReferences { get; set; }

        [XmlElementAttribute("BattleTargetingUnitBehaviorWeightsReferences")]
        public XmlNamedReference[] BattleTargetingUnitBehaviorWeightsReferences { get; set; }
    }
}
