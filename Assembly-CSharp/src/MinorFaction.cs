/*
 * Defines a minor faction read from XML, whose assimilation traits are resolved from named
 * references and supply its simulation descriptors. Cloning a faction flagged for randomization
 * picks a random eligible minor faction from the database instead and marks the copy random.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;


public class MinorFaction : Faction
{
  [XmlElement(Type = typeof(XmlNamedReference), ElementName = "AssimilationTrait")]
  public XmlNamedReference[] AssimilationTraitReferences { get; set; }

  [XmlIgnore]
  public FactionTrait[] AssimilationTraits
  {
    get
    {
      return XmlNamedReference.GetInstancesFromXmlReferences<FactionTrait>(AssimilationTraitReferences, ref assimilationTraits);
    }
  }

  [XmlElement(Type = typeof(XmlNamedReference), ElementName = "CityPacificationDescriptor")]
  public XmlNamedReference CityPacificationDescriptor { get; set; }

  [XmlElement(Type = typeof(XmlNamedReference), ElementName = "MercenaryUnitDesignReference")]
  public XmlNamedReference[] MercenaryUnitDesignReferences { get; set; }

  public override object Clone()
  {
    if (base.HasToBeRandomized)
    {
      IDatabase<Faction> database = Databases.GetDatabase<Faction>(false);
      if (database != null)
      {
        List<Faction> candidates = new List<Faction>();
        foreach (Faction faction in database.GetValues())
        {
          // Hidden and random factions are excluded, so the Clone call below always reaches the
          // plain copy path instead of recursing.
          if (faction is MinorFaction && !faction.IsHidden && !faction.HasToBeRandomized)
          {
            candidates.Add(faction);
          }
        }
        // The integer Range excludes its upper bound, so the index runs from 0 to Count minus 1.
        MinorFaction minorFaction = candidates[UnityEngine.Random.Range(0, candidates.Count)].Clone() as MinorFaction;
        minorFaction.IsRandom = true;
        return minorFaction;
      }
      return null;
    }
    // A non-random faction is copied shallowly, so its arrays and references stay shared with the
    // original.
    return base.MemberwiseClone();
  }

  public override IEnumerable<SimulationDescriptor> GetDescriptors()
  {
    foreach (FactionTrait factionTrait in AssimilationTraits)
    {
      // Null trait entries are skipped instead of breaking the enumeration.
      if (!(factionTrait == null))
      {
        foreach (SimulationDescriptor simulationDescriptor in factionTrait.GetDescriptors())
        {
          yield return simulationDescriptor;
        }
      }
    }
  }

  private FactionTrait[] assimilationTraits;
}
