/*
 * Raises money from population: for every city that produces dust per population, each configured
 * population kind becomes an auction item whose score scales with that city's dust yield. Each
 * sale moves one population unit into the dust population. GatherAuctionItems fills the item list
 * once, and the inherited selling loop then calls SellOne for each unit, which also adds the unit
 * to a per-city report instruction. The PopulationModifier entries, read from XML, decide which
 * population properties can be sold and how strongly each is weighted.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

public class Auction_Population : Auction<AuctionItem_Population>
{
    /// <summary>
    /// Each PopulationModifier child element adds one entry, and the whole array is walked again
    /// for every city during gathering.
    /// </summary>
    [XmlElement(ElementName = "PopulationModifier", Type = typeof(PopulationModifier))]
    public PopulationModifier[] PopulationModifiers { get; set; }
    public override void GatherAuctionItems(Empire empire)
    {
        base.GatherAuctionItems(empire);
        DepartmentOfTheInterior agency = empire.GetAgency<DepartmentOfTheInterior>();
        for (int i = 0; i < agency.Cities.Count; i++)
        {
            // Get the dust bonus from the colony.
            float cityDust = agency.Cities[i].GetPropertyValue(SimulationProperties.BaseDustPerPopulation);
            // Skip colonies without any dust generation capacity.
            if (cityDust == 0)
            {
                // A city with zero dust per population yields no items at all, whatever population
                // it holds.
                continue;
            }
            // Go for each population category with specific bonus.
            for (int j = 0; j < this.PopulationModifiers.Length; j++)
            {
                // Compute the score modifier.
                float scoreModifier = cityDust * this.PopulationModifiers[j].ScoreModifier;
                // Get the number of available population of this type.
                int availablePopulation = Mathf.FloorToInt(agency.Cities[i].GetPropertyValue(this.PopulationModifiers[j].PopulationProperty));
                // And add it.
                if (availablePopulation > 0)
                {
                    // Example: dust 2 per population and a modifier of 1.5 give score 3; a
                    // population property of 3.7 floors to 3 units, all held by this single item
                    // and sold one unit per SellOne call.
                    AuctionItems.Add(new AuctionItem_Population(agency.Cities[i], scoreModifier, this.PopulationModifiers[j].PopulationProperty, availablePopulation));
                }
            }
        }
    }

    protected override Cyrotor.Unity.Game.Orders.Order SellOne(Empire empire, AuctionItem_Population item, ref List<AuctionInstruction> instructions)
    {
        // The item's entity is used as a City, and its localized name keys the report instruction.
        City city = item.GameEntity as City;
        // Matching on both the Population type and the city name gives each city a single Move
        // line that counts every unit sold from it, across all population kinds.
        AuctionInstruction instruction = instructions.Find(delegate(AuctionInstruction match)
        {
            return match.Priority == AuctionInstruction.AuctionType.Population
                && match.ItemName == city.LocalizedName;
        });
        if (instruction == null)
        {
            instruction = new AuctionInstruction(AuctionInstruction.AuctionType.Population, AuctionInstruction.AuctionAction.Move, city.LocalizedName, 0, string.Empty);
            instructions.Add(instruction);
        }
        instruction.Quantity++;
        // Each call sells exactly one unit, so the item runs out after AvailablePopulation calls.
        item.AvailablePopulation--;
        return new OrderMovePopulation(empire.Index, item.ItemGuid, item.SourcePropertyName, SimulationProperties.DustPopulation, 1);
    }

    public class PopulationModifier
    {
        [XmlIgnore]
        public StaticString PopulationProperty { get; set; }

        [XmlAttribute]
        public float ScoreModifier { get; set; }

        /// <summary>
        /// Bridges the XML string attribute and the StaticString used at runtime, in both
        /// directions.
        /// </summary>
        [XmlAttribute("PopulationProperty")]
        public string XmlSerializablePopulationProperty
        {
            get
            {
                return this.PopulationProperty;
            }
            set
            {
                this.PopulationProperty = value;
            }
        }
    }
}
