/*
 * Describes a hero unit design read from XML. It extends the design with its own abilities, a
 * skill allocation reference, a name for its GUI element and an optional default equipment set.
 * When an equipment set is given in XML, it replaces the inherited default. Ability queries are
 * passed to the base design unchanged.
 */
using System.Xml.Serialization;
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml;
using UnityEngine;

/// <summary>
/// This class is the base definition of an legendary unit. It is the definition of a unit's body (i.e a set of equipment slot) to be associated with unit abilities (i.e. featured "hero" traits). The definition is then instanciated as a hero unit entity on the strategic map.
/// </summary>
public class UnitProfile : UnitDesign
{
    public UnitProfile()
    {
        // Both constructors tag the instance with the UnitProfile category; the named one also
        // sets Name.
        this.Category = ReadOnlyCategory;
    }

    public UnitProfile(string name)
    {
        this.Category = ReadOnlyCategory;
        this.Name = name;
    }

    /// <summary>
    /// It's always useful to factorize some remarkable strings.
    /// </summary>
    public static readonly string ReadOnlyCategory = "UnitProfile";

    [XmlIgnoreAttribute]
    public override UnitEquipmentSet DefaultUnitEquipmentSet
    {
        get
        {
            // An equipment set given in XML takes precedence; without one, the inherited default
            // is returned.
            if (this.XmlSerializableDefaultUnitEquipmentSet != null)
            {
                return this.XmlSerializableDefaultUnitEquipmentSet;
            }
            return base.DefaultUnitEquipmentSet;
        }
    }

    [XmlIgnoreAttribute]
    public bool IsHero
    {
        get
        {
            // Every profile reports itself as a hero, whatever its data.
            return true;
        }
    }
    
    [XmlElementAttribute(Type = typeof(UnitAbilityReference), ElementName = "ProfileAbilityReferences")]
    public UnitAbilityReference[] ProfileAbilityReferences { get; set; }

    [XmlIgnoreAttribute]
    public StaticString ProfileGuiElementName { get; private set; }

    public XmlNamedReference UnitSkillAllocationSchemeReference { get; set; }

    [XmlElementAttribute(Type = typeof(UnitEquipmentSet), ElementName = "DefaultUnitEquipmentSet")]
    public UnitEquipmentSet XmlSerializableDefaultUnitEquipmentSet { get; set; }

    /// <summary>
    /// The serializer reads and writes the GUI element name through this string property, because
    /// the StaticString property is ignored for XML.
    /// </summary>
    [XmlAttributeAttribute("ProfileGuiElementName")]
    public string XmlSerializableProfileGuiElementName
    {
        get
        {
            return this.ProfileGuiElementName;
        }
        set
        {
            this.ProfileGuiElementName = value;
        }
    }

    /// <summary>
    /// Overriding is cool, but mostly here for comment reasons.
    /// </summary>
    public override bool CheckUnitAbility(StaticString unitAbilityName, int level = -1)
    {
        // Gives the same answer as the base design, so profile abilities count only if the base
        // design includes them.
        return base.CheckUnitAbility(unitAbilityName, level);
    }

    /// <summary>
    /// Overriding is cool, but mostly here for comment reasons.
    /// </summary>
    public override UnitAbilityReference[] GetAbilities()
    {
        // Returns the base design's list unchanged.
        return base.GetAbilities();
    }
}
