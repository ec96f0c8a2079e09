/*
 * Manages an empire's cities. It founds them from colonization or creation orders, grows or
 * shrinks their population from the city growth stock, spreads that population over five
 * specialties, extends them with districts and improvements, and runs sieges, razing and changes
 * of owner. Each order preprocessor validates its input and fills in the generated GUIDs, costs
 * and tile names, so its processor applies a change that is fully described in the order. Static
 * databases and the world positionning service are published by the first instance that
 * initializes and cleared on release; static helpers use them to stamp terrain, biome, anomaly,
 * river and point-of-interest descriptors on districts. The city list, assimilated minor factions
 * and discovery records round-trip through XML, and turn passes drive growth, defense, unit
 * upkeep, cooldowns, razing and queued extensions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Cyrotor;
using Cyrotor.Endless.Fantasy;
using Cyrotor.Extensions;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.View;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Each attribute pairs an order type with a name that matches the methods named after it below, a
/// Preprocessor that validates and completes the order and a Processor that applies it;
/// BailiffReport has only a processor here.
/// </summary>
[OrderProcessor(typeof(OrderCreateDistrictImprovement), "CreateDistrictImprovement")]
[OrderProcessor(typeof(OrderSwapCityOwner), "SwapCityOwner")]
[OrderProcessor(typeof(OrderDestroyCity), "DestroyCity")]
[OrderProcessor(typeof(OrderDestroyPointOfInterestImprovement), "DestroyPointOfInterestImprovement")]
[OrderProcessor(typeof(OrderAssignPopulation), "AssignPopulation")]
[OrderProcessor(typeof(OrderBribeVillage), "BribeVillage")]
[OrderProcessor(typeof(OrderMovePopulation), "MovePopulation")]
[OrderProcessor(typeof(OrderCreateCity), "CreateCity")]
[OrderProcessor(typeof(OrderChangeEntityUserDefinedName), "ChangeEntityUserDefinedName")]
[OrderProcessor(typeof(OrderColonize), "Colonize")]
[OrderProcessor(typeof(OrderChangeRegionUserDefinedName), "ChangeRegionUserDefinedName")]
[OrderProcessor(typeof(OrderDestroyCityImprovement), "DestroyCityImprovement")]
[OrderProcessor(typeof(OrderAssimilateFaction), "AssimilateFaction")]
[OrderProcessor(typeof(OrderSacrificePopulation), "SacrificePopulation")]
[OrderProcessor(typeof(OrderBuyOutPopulation), "BuyOutPopulation")]
[OrderProcessor(typeof(OrderToggleSiege), "ToggleSiege")]
[OrderProcessor(typeof(OrderBailiffReport), "BailiffReport")]
public class DepartmentOfTheInterior : Agency, IXmlSerializable
{

	private const int MaximumNumberOfAssimilatedEmpires = 3;

	/// <summary>
	/// Number of neighbour directions around a tile; loops cast 0 to 5 to WorldOrientation, and
	/// UpdateDistrictSeparations uses half of this count to find the opposite side.
	/// </summary>
	private const int MaximumNumberOfNeighbourTiles = 6;

	/// <summary>
	/// Threshold used by UpdateDistrictLevel: a district reaches level N + 1 only when at least
	/// this many non-exploitation neighbours are at level N or above.
	/// </summary>
	private const int MinimumNumberOfExtensionNeighbourForLevelUp = 4;

	/// <summary>
	/// Parsed tokens of the registry growth formula, built on the first ComputeGrowthLimit call and
	/// shared by all instances until OnRelease clears the context.
	/// </summary>
	private static object[] growthFormulaTokens;

	/// <summary>
	/// Parsed tokens of the registry assimilation formula, built on the first GetAssimilationCost
	/// call.
	/// </summary>
	private static object[] assimilationFormulaTokens;

	/// <summary>
	/// Interpreter context for the growth formula; Population is registered into it before each
	/// evaluation.
	/// </summary>
	private static InterpreterContext growthInterpreterContext;

	/// <summary>
	/// Interpreter context for the assimilation formula; its SimulationObject is rebound to the
	/// asking empire on each call.
	/// </summary>
	private static InterpreterContext assimilationInterpreterContext;

	/// <summary>
	/// Descriptor names put on armies standing on a besieged city's districts by
	/// UpdateBesiegerStatus and UpdateDefenderStatus.
	/// </summary>
	public static StaticString ArmyStatusBesiegerDescriptorName = "ArmyStatusBesieger";

	public static StaticString ArmyStatusDefenderDescriptorName = "ArmyStatusCityDefender";

	/// <summary>
	/// Minor factions this empire has assimilated, compared by name throughout and saved as the
	/// AssimilatedFactions element.
	/// </summary>
	private List<Faction> assimilatedFactions = new List<Faction>();

	/// <summary>
	/// Names of minor factions whose villages this empire has already seen; saved so that the
	/// encounter bit on each minor empire can be set again without a second discovery event.
	/// </summary>
	private List<StaticString> encounteredMinorFaction = new List<StaticString>();

	/// <summary>
	/// Bit mask, built from each empire's Bits, of the major empires for which a discovery order
	/// has already been posted by this instance.
	/// </summary>
	private int majorEmpiresDiscoveredBits;

	/// <summary>
	/// Minor faction names for which the assimilable notification has been sent, so
	/// BindMinorFactionToCity notifies once per faction; saved as FirstAssimilableMinorFactions.
	/// </summary>
	private List<StaticString> alreadyNotifyForAssimilation = new List<StaticString>();

	/// <summary>
	/// Cities of this empire, kept sorted by GUID so that AddCity and RemoveCity can binary-search
	/// the list.
	/// </summary>
	private List<City> cities = new System.Collections.Generic.List<City>();

	/// <summary>
	/// District improvements whose construction has completed, held until the server's turn-ended
	/// pass posts them as orders.
	/// </summary>
	private List<OrderCreateDistrictImprovement> pendingExtensions = new List<OrderCreateDistrictImprovement>();

	/// <summary>
	/// How many sources grant each faction trait. The empire's own traits start at 1 in
	/// OnInitialize and each assimilated minor faction adds one, so a trait's descriptors are
	/// removed only when its count drops to zero.
	/// </summary>
	private Dictionary<FactionTrait, int> factionTraitReferenceCount = new Dictionary<FactionTrait, int>();

	private DepartmentOfTheTreasury departmentOfTheTreasury;

	private DepartmentOfIndustry departmentOfIndustry;

	private DepartmentOfScience departmentOfScience;

	private DepartmentOfForeignAffairs departmentOfForeignAffairs;

	/// <summary>
	/// Backing field of MainCity; the property setter also moves the MainCity descriptor or tag.
	/// </summary>
	private City mainCity;

	/// <summary>
	/// Mapping layers are applied only when both their name and their type equal these two values.
	/// </summary>
	internal static StaticString SimulationLayerName = "Simulation";

	internal static StaticString SimulationLayerType = "Simulation";

	/// <summary>
	/// Agency for one empire; databases, services and sibling departments are resolved later in
	/// OnInitialize.
	/// </summary>
	public DepartmentOfTheInterior(Empire empire)
		: base(empire)
	{
		// MainCity is assigned later, by CreateCity for the first city built or by ReadXml from
		// the saved GUID.
		this.mainCity = null;
	}

	/// <summary>
	/// Raised with Add or Remove when AssimilateMinorFaction or DeassimilateFaction changes the
	/// assimilated list.
	/// </summary>
	public event CollectionChangeEventHandler AssimilatedFactionsCollectionChanged;

	/// <summary>
	/// Raised by AddCity and RemoveCity through OnCitiesCollectionChanged.
	/// </summary>
	public event CollectionChangeEventHandler CitiesCollectionChanged;

	/// <summary>
	/// Occurs when the repartition of the population has changed (for example, after an order AssignPopulation has been executed).
	/// </summary>
	public event EventHandler<PopulationRepartitionEventArgs> PopulationRepartitionChanged;

	/// <summary>
	/// Gets the <see cref="IDatabase{SimulationDescriptor}"/> for the current running game in a static context.
	/// </summary>
	private static IDatabase<SimulationDescriptor> SimulationDescriptorDatabaseStatic { get; set; }

	/// <summary>
	/// Gets the <see cref="IDatabase{TerrainTypeMapping}"/> for the current runninf game in a static context.
	/// </summary>
	private static IDatabase<TerrainTypeMapping> TerrainTypeMappingDatabaseStatic { get; set; }

	/// <summary>
	/// Gets the <see cref="IDatabase{AnomalyTypeMapping}"/> for the current running game ina static context.
	/// </summary>
	private static IDatabase<AnomalyTypeMapping> AnomalyTypeMappingDatabaseStatic { get; set; }

	/// <summary>
	/// Gets the <see cref="IDatabase{BiomeTypeMapping}"/> for the current running game in a static context.
	/// </summary>
	private static IDatabase<BiomeTypeMapping> BiomeTypeMappingDatabaseStatic { get; set; }

	/// <summary>
	/// Gets the <see cref="IDatabase{RiverTypeMapping}"/> for the current running game in a static context.
	/// </summary>
	private static IDatabase<RiverTypeMapping> RiverTypeMappingDatabaseStatic { get; set; }

	/// <summary>
	/// Gets the <see cref="IWorldPositionningService"/> for the current running game in a static context.
	/// </summary>
	private static IWorldPositionningService WorldPositionningServiceStatic { get; set; }

	/// <summary>
	/// Stamps a freshly created district: the ClassDistrict descriptor, the four tile mapping
	/// layers, the district type (which also resets its level to 0), then point-of-interest bonuses
	/// at its position. Terrain and biome names may not be empty because their helpers throw, while
	/// empty anomaly or river names are skipped.
	/// </summary>
	public static void ApplyDistrictDescriptors(Cyrotor.Unity.Game.Empire empire, District district, DistrictType districtType, StaticString terrainTypeName, StaticString biomeTypeName, StaticString anomalyTypeName, StaticString riverTypeName)
	{
		SimulationDescriptor simulationDescriptor = null;
		if (DepartmentOfTheInterior.SimulationDescriptorDatabaseStatic.TryGetValue("ClassDistrict", out simulationDescriptor))
		{
			district.AddDescriptor(simulationDescriptor, false);
		}

		DepartmentOfTheInterior.ApplyTerrainTypeDescriptor(district, terrainTypeName);
		DepartmentOfTheInterior.ApplyBiomeTypeDescriptor(district, biomeTypeName);
		DepartmentOfTheInterior.ApplyAnomalyDescriptor(district, anomalyTypeName);
		DepartmentOfTheInterior.ApplyDistrictType(district, districtType);
		DepartmentOfTheInterior.ApplyRiverTypeDescriptor(district, riverTypeName);
		DepartmentOfTheInterior.ApplyPointOfInterestDescriptors(empire, district, district.WorldPosition);
	}

	/// <summary>
	/// Reads the tile's terrain, biome, anomaly and river mapping names from the world and applies
	/// them through the SimulationObject overload, which adds the DistrictLevel0 and type
	/// descriptors without calling SetLevel; the Type field is set last.
	/// </summary>
	public static void ApplyDistrictDescriptors(Cyrotor.Unity.Game.Empire empire, District district, DistrictType districtType = DistrictType.Exploitation)
	{
		byte terrainType = WorldPositionningServiceStatic.GetTerrainType(district.WorldPosition);
		StaticString terrainTypeMappingName = WorldPositionningServiceStatic.GetTerrainTypeMappingName(terrainType);
		byte biomeType = WorldPositionningServiceStatic.GetBiomeType(district.WorldPosition);
		StaticString biomeTypeMappingName = WorldPositionningServiceStatic.GetBiomeTypeMappingName(biomeType);
		byte anomalyType = WorldPositionningServiceStatic.GetAnomalyType(district.WorldPosition);
		StaticString anomalyTypeMappingName = WorldPositionningServiceStatic.GetAnomalyTypeMappingName(anomalyType);
		short riverId = WorldPositionningServiceStatic.GetRiverId(district.WorldPosition);
		StaticString riverTypeMappingName = WorldPositionningServiceStatic.GetRiverTypeMappingName(riverId);
		DepartmentOfTheInterior.ApplyDistrictDescriptors(district, districtType, terrainTypeMappingName, biomeTypeMappingName, anomalyTypeMappingName, riverTypeMappingName);
		DepartmentOfTheInterior.ApplyPointOfInterestDescriptors(empire, district, district.WorldPosition);

		district.Type = districtType;
	}

	/// <summary>
	/// Applies the class, mapping and type descriptors to a bare SimulationObject, such as the
	/// districtProxy of ApplyDistrictProxyDescriptors. Unlike ApplyDistrictType it only adds
	/// descriptors and leaves type and level fields alone.
	/// </summary>
	public static void ApplyDistrictDescriptors(SimulationObject district, DistrictType districtType, StaticString terrainTypeName, StaticString biomeTypeName, StaticString anomalyTypeName, StaticString riverTypeName)
	{
		SimulationDescriptor simulationDescriptor = null;
		if (DepartmentOfTheInterior.SimulationDescriptorDatabaseStatic.TryGetValue("ClassDistrict", out simulationDescriptor))
		{
			district.AddDescriptor(simulationDescriptor);
		}

		DepartmentOfTheInterior.ApplyTerrainTypeDescriptor(district, terrainTypeName);
		DepartmentOfTheInterior.ApplyBiomeTypeDescriptor(district, biomeTypeName);
		DepartmentOfTheInterior.ApplyAnomalyDescriptor(district, anomalyTypeName);
		DepartmentOfTheInterior.ApplyDistrictTypeDescriptor(district, districtType);
		DepartmentOfTheInterior.ApplyRiverTypeDescriptor(district, riverTypeName);
	}

	/// <summary>
	/// Same lookup as the position-based ApplyDistrictDescriptors, but for a simulation object that
	/// is not a District, so the world position is a parameter and no Type is set.
	/// </summary>
	public static void ApplyDistrictProxyDescriptors(Cyrotor.Unity.Game.Empire empire, SimulationObject districtProxy, WorldPosition worldPosition, DistrictType districtType = DistrictType.Exploitation)
	{
		byte terrainType = WorldPositionningServiceStatic.GetTerrainType(worldPosition);
		StaticString terrainTypeMappingName = WorldPositionningServiceStatic.GetTerrainTypeMappingName(terrainType);
		byte biomeType = WorldPositionningServiceStatic.GetBiomeType(worldPosition);
		StaticString biomeTypeMappingName = WorldPositionningServiceStatic.GetBiomeTypeMappingName(biomeType);
		byte anomalyType = WorldPositionningServiceStatic.GetAnomalyType(worldPosition);
		StaticString anomalyTypeMappingName = WorldPositionningServiceStatic.GetAnomalyTypeMappingName(anomalyType);
		short riverId = WorldPositionningServiceStatic.GetRiverId(worldPosition);
		StaticString riverTypeMappingName = WorldPositionningServiceStatic.GetRiverTypeMappingName(riverId);
		DepartmentOfTheInterior.ApplyDistrictDescriptors(districtProxy, districtType, terrainTypeMappingName, biomeTypeMappingName, anomalyTypeMappingName, riverTypeMappingName);
		DepartmentOfTheInterior.ApplyPointOfInterestDescriptors(empire, districtProxy, worldPosition);
	}

	/// <summary>
	/// Buyout depends here only on the owning empire carrying the FactionTraitBuyOutPopulation tag;
	/// cooldown and costs are checked in BuyOutPopulationPreprocessor.
	/// </summary>
	public static bool CanBuyoutPopulation(City city)
	{
		if (city == null)
		{
			return false;
		}

		return city.Empire.SimulationObject.Tags.Contains("FactionTraitBuyOutPopulation");
	}

	/// <summary>
	/// A city may sacrifice only when it is not besieged, holds at least 2 population so that one
	/// point can go while 1 remains, and its empire's science department allows it.
	/// </summary>
	public static bool CanSacrificePopulation(City city)
	{
		if (city == null || city.Empire == null)
		{
			return false;
		}

		if (city.BesiegingEmpire != null)
		{
			return false;
		}

		DepartmentOfScience agency = city.Empire.GetAgency<DepartmentOfScience>();

		if (agency == null)
		{
			return false;
		}

		if (city.GetPropertyValue(SimulationProperties.Population) < 2f)
		{
			return false;
		}

		return agency.CanSacrificePopulation();
	}

	/// <summary>
	/// Removes the improvement on a point of interest and, when a city holds the region, refreshes
	/// that city and marks line of sight dirty. If the point's visibility technology is not
	/// researched, removing the improvement also hides the point, so its DistrictBonus descriptor
	/// is taken off the district at that position; with no visibility technology defined the bonus
	/// stays.
	/// </summary>
	public static void DestroyPointOfInterest(PointOfInterest pointOfInterest)
	{
		if (pointOfInterest.PointOfInterestImprovement != null)
		{
			pointOfInterest.RemovePointOfInterestImprovement();
			Region region = DepartmentOfTheInterior.WorldPositionningServiceStatic.GetRegion(pointOfInterest.WorldPosition);
			if (region != null && region.City != null)
			{
				region.City.Refresh(false);
				pointOfInterest.LineOfSightDirty = true;

				District district = null;
				for (int i = 0; i < region.City.Districts.Count; i++)
				{
					if (region.City.Districts[i].WorldPosition == pointOfInterest.WorldPosition)
					{
						district = region.City.Districts[i];

						string technologyName;
						if (pointOfInterest.PointOfInterestDefinition.TryGetValue("VisibilityTechnology", out technologyName))
						{
							DepartmentOfScience departmentOfScience = region.City.Empire.GetAgency<DepartmentOfScience>();
							if (departmentOfScience.GetTechnologyState(technologyName) != DepartmentOfScience.ConstructibleElement.State.Researched)
							{
								string descriptorName;
								if (pointOfInterest.PointOfInterestDefinition.TryGetValue("DistrictBonus", out descriptorName))
								{
									district.RemoveDescriptorByName(descriptorName);
								}
							}
						}

						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// A point is hidden only when it names a VisibilityTechnology, has no improvement, and the
	/// empire has not researched that technology; a point without that property is visible.
	/// </summary>
	public static bool IsPointOfInterestVisible(Cyrotor.Unity.Game.Empire empire, PointOfInterest pointOfInterest)
	{
		var agency = empire.GetAgency<DepartmentOfScience>();

		string technologyName;
		if (pointOfInterest.PointOfInterestDefinition.TryGetValue("VisibilityTechnology", out technologyName))
		{
			if (pointOfInterest.PointOfInterestImprovement == null && agency.GetTechnologyState(technologyName) != DepartmentOfScience.ConstructibleElement.State.Researched)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Adds the descriptors of the anomaly mapping's Simulation layers; an empty name or a name the
	/// database lacks adds nothing.
	/// </summary>
	private static void ApplyAnomalyDescriptor(SimulationObject districtProxy, StaticString anomalyTypeName)
	{
		if (StaticString.IsNullOrEmpty(anomalyTypeName))
		{
			return;
		}

		AnomalyTypeMapping anomalyTypeMapping;
		if (DepartmentOfTheInterior.AnomalyTypeMappingDatabaseStatic.TryGetValue(anomalyTypeName, out anomalyTypeMapping))
		{
			if (anomalyTypeMapping.Layers == null)
			{
				return;
			}

			for (int index = 0; index < anomalyTypeMapping.Layers.Length; index++)
			{
				if (!(anomalyTypeMapping.Layers[index].Name == DepartmentOfTheInterior.SimulationLayerName))
				{
					continue;
				}

				if (!(anomalyTypeMapping.Layers[index].Type == DepartmentOfTheInterior.SimulationLayerType))
				{
					continue;
				}

				ApplySimulationLayerDescriptors(districtProxy, anomalyTypeMapping.Layers[index]);
			}
		}
	}

	/// <summary>
	/// Turns a District into the given type: sets Type, resets the level to 0, adds DistrictLevel0
	/// unless its tag is already present, and swaps in the DistrictType&lt;name&gt; descriptor, for
	/// example DistrictTypeExtension when ExtendCityAt calls it.
	/// </summary>
	private static void ApplyDistrictType(District district, DistrictType districtType)
	{
		district.Type = districtType;
		district.SetLevel(0, true);
		SimulationDescriptor simulationDescriptor;
		if (!district.SimulationObject.Tags.Contains("DistrictLevel0") && DepartmentOfTheInterior.SimulationDescriptorDatabaseStatic.TryGetValue("DistrictLevel0", out simulationDescriptor))
		{
			district.AddDescriptor(simulationDescriptor, false);
		}

		string simulationDescriptorNameForDistrict = string.Format("DistrictType{0}", districtType.ToString());
		if (DepartmentOfTheInterior.SimulationDescriptorDatabaseStatic.TryGetValue(simulationDescriptorNameForDistrict, out simulationDescriptor))
		{
			district.SwapDescriptor(simulationDescriptor);
		}
	}

	/// <summary>
	/// Descriptor-only counterpart of ApplyDistrictType for a plain SimulationObject: it adds
	/// DistrictLevel0 and DistrictType&lt;name&gt; with no tag check and no level change.
	/// </summary>
	private static void ApplyDistrictTypeDescriptor(SimulationObject districtProxy, DistrictType districtType)
	{
		SimulationDescriptor simulationDescriptor;
		if (DepartmentOfTheInterior.SimulationDescriptorDatabaseStatic.TryGetValue("DistrictLevel0", out simulationDescriptor))
		{
			districtProxy.AddDescriptor(simulationDescriptor);
		}

		string simulationDescriptorNameForDistrict = string.Format("DistrictType{0}", districtType.ToString());
		if (DepartmentOfTheInterior.SimulationDescriptorDatabaseStatic.TryGetValue(simulationDescriptorNameForDistrict, out simulationDescriptor))
		{
			districtProxy.AddDescriptor(simulationDescriptor);
		}
	}

	/// <summary>
	/// Byte overload: maps the raw terrain type to its name first, and an unmapped byte (empty
	/// name) returns instead of reaching the name overload, which throws on empty names.
	/// </summary>
	private static void ApplyTerrainTypeDescriptor(SimulationObject districtProxy, byte terrainType)
	{
		StaticString terrainTypeMappingName = WorldPositionningServiceStatic.GetTerrainTypeMappingName(terrainType);
		if (StaticString.IsNullOrEmpty(terrainTypeMappingName))
		{
			return;
		}

		DepartmentOfTheInterior.ApplyTerrainTypeDescriptor(districtProxy, terrainTypeMappingName);
	}

	/// <summary>
	/// An empty biome name throws ArgumentException, unlike the anomaly and river helpers, so
	/// callers must supply one; a name missing from the database adds nothing.
	/// </summary>
	private static void ApplyBiomeTypeDescriptor(SimulationObject districtProxy, StaticString biomeTypeName)
	{
		if (StaticString.IsNullOrEmpty(biomeTypeName))
		{
			throw new ArgumentException("biomeTypeName");
		}

		BiomeTypeMapping biomeTypeMapping;
		if (DepartmentOfTheInterior.BiomeTypeMappingDatabaseStatic.TryGetValue(biomeTypeName, out biomeTypeMapping))
		{
			if (biomeTypeMapping.Layers == null)
			{
				return;
			}

			for (int index = 0; index < biomeTypeMapping.Layers.Length; index++)
			{
				if (!(biomeTypeMapping.Layers[index].Name == DepartmentOfTheInterior.SimulationLayerName))
				{
					continue;
				}

				if (!(biomeTypeMapping.Layers[index].Type == DepartmentOfTheInterior.SimulationLayerType))
				{
					continue;
				}

				ApplySimulationLayerDescriptors(districtProxy, biomeTypeMapping.Layers[index]);
			}
		}
	}

	/// <summary>
	/// Same rule as the biome helper: an empty terrain name throws, a name missing from the
	/// database adds nothing.
	/// </summary>
	private static void ApplyTerrainTypeDescriptor(SimulationObject districtProxy, StaticString terrainTypeName)
	{
		if (StaticString.IsNullOrEmpty(terrainTypeName))
		{
			throw new ArgumentException("terrainTypeName");
		}

		TerrainTypeMapping terrainTypeMapping;
		if (DepartmentOfTheInterior.TerrainTypeMappingDatabaseStatic.TryGetValue(terrainTypeName, out terrainTypeMapping))
		{
			if (terrainTypeMapping.Layers == null)
			{
				return;
			}

			for (int index = 0; index < terrainTypeMapping.Layers.Length; index++)
			{
				if (!(terrainTypeMapping.Layers[index].Name == DepartmentOfTheInterior.SimulationLayerName))
				{
					continue;
				}

				if (!(terrainTypeMapping.Layers[index].Type == DepartmentOfTheInterior.SimulationLayerType))
				{
					continue;
				}

				ApplySimulationLayerDescriptors(districtProxy, terrainTypeMapping.Layers[index]);
			}
		}
	}

	/// <summary>
	/// Applies the descriptors of each point of interest lying exactly on the position; the region
	/// is used without a null check, so the position must lie inside a region.
	/// </summary>
	private static void ApplyPointOfInterestDescriptors(Cyrotor.Unity.Game.Empire empire, SimulationObject districtProxy, WorldPosition worldPosition)
	{
		Region region = DepartmentOfTheInterior.WorldPositionningServiceStatic.GetRegion(worldPosition);
		for (int index = 0; index < region.PointOfInterests.Length; index++)
		{
			if (region.PointOfInterests[index].WorldPosition == worldPosition)
			{
				ApplyPointOfInterestDescriptors(empire, districtProxy, region.PointOfInterests[index]);
			}
		}
	}

	/// <summary>
	/// Skips a point that is still hidden, by the same rule as IsPointOfInterestVisible. Otherwise
	/// it adds the DistrictBonus descriptor when the definition names one the database holds, plus
	/// TerrainTagPointOfInterest. The technologyName variable is reused for the bonus descriptor
	/// name.
	/// </summary>
	private static void ApplyPointOfInterestDescriptors(Cyrotor.Unity.Game.Empire empire, SimulationObject districtProxy, PointOfInterest pointOfInterest)
	{
		var agency = empire.GetAgency<DepartmentOfScience>();

		string technologyName;
		if (pointOfInterest.PointOfInterestDefinition.TryGetValue("VisibilityTechnology", out technologyName))
		{
			if (pointOfInterest.PointOfInterestImprovement == null && agency.GetTechnologyState(technologyName) != DepartmentOfScience.ConstructibleElement.State.Researched)
			{
				return;
			}
		}

		SimulationDescriptor simulationDescriptor;
		if (pointOfInterest.PointOfInterestDefinition.TryGetValue("DistrictBonus", out technologyName))
		{
			if (DepartmentOfTheInterior.SimulationDescriptorDatabaseStatic.TryGetValue(technologyName, out simulationDescriptor))
			{
				districtProxy.AddDescriptor(simulationDescriptor);
			}
		}

		if (DepartmentOfTheInterior.SimulationDescriptorDatabaseStatic.TryGetValue("TerrainTagPointOfInterest", out simulationDescriptor))
		{
			districtProxy.AddDescriptor(simulationDescriptor);
		}
	}

	/// <summary>
	/// An empty river name returns without adding anything; otherwise the mapping's Simulation
	/// layers are applied.
	/// </summary>
	private static void ApplyRiverTypeDescriptor(SimulationObject districtProxy, StaticString riverTypeName)
	{
		if (StaticString.IsNullOrEmpty(riverTypeName))
		{
			return;
		}

		RiverTypeMapping riverTypeMapping;
		if (DepartmentOfTheInterior.RiverTypeMappingDatabaseStatic.TryGetValue(riverTypeName, out riverTypeMapping))
		{
			if (riverTypeMapping.Layers == null)
			{
				return;
			}

			for (int index = 0; index < riverTypeMapping.Layers.Length; index++)
			{
				if (!(riverTypeMapping.Layers[index].Name == DepartmentOfTheInterior.SimulationLayerName))
				{
					continue;
				}

				if (!(riverTypeMapping.Layers[index].Type == DepartmentOfTheInterior.SimulationLayerType))
				{
					continue;
				}

				ApplySimulationLayerDescriptors(districtProxy, riverTypeMapping.Layers[index]);
			}
		}
	}

	/// <summary>
	/// Each sample value is looked up as a descriptor name in the static database; names it lacks
	/// are skipped.
	/// </summary>
	private static void ApplySimulationLayerDescriptors(SimulationObject districtProxy, SimulationLayer simulationLayer)
	{
		SimulationDescriptor simulationDescriptor;
		for (int i = 0; i < simulationLayer.Samples.Length; i++)
		{
			if (DepartmentOfTheInterior.SimulationDescriptorDatabaseStatic.TryGetValue(simulationLayer.Samples[i].Value, out simulationDescriptor))
			{
				districtProxy.AddDescriptor(simulationDescriptor);
			}
		}
	}

	/// <summary>
	/// Reads the layout WriteXml produces: the Cities element with Count and MainCityGuid
	/// attributes, then AssimilatedFactions, then the EncounteredMinorFactions and
	/// FirstAssimilableMinorFactions elements, which are read only if present. Each list is cleared
	/// before it is refilled.
	/// </summary>
	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		// Both attributes are read before ReadStartElement because they sit on the Cities element
		// itself.
		int cityCount = reader.GetAttribute<int>("Count");
		var mainCityGuid = reader.GetAttribute<ulong>("MainCityGuid");
		reader.ReadStartElement("Cities");
		this.cities.Clear();
		for (int index = 0; index < cityCount; index++)
		{
			var guid = reader.GetAttribute<ulong>("GUID");
			// Each City is created with its saved GUID and owning empire before deserialization
			// fills it; AddCity then inserts it in GUID order, links its region and attaches its
			// points of interest.
			var city = new City((GameEntityGUID)guid) { Empire = base.Empire as Empire };
			reader.ReadElementSerializable<City>(ref city);

			if (city != null)
			{
				this.AddCity(city);
				// A zero MainCityGuid, written when there was no main city, matches no city and
				// leaves MainCity unset here.
				if ((GameEntityGUID)mainCityGuid != GameEntityGUID.Zero && city.GUID == (GameEntityGUID)mainCityGuid)
					this.MainCity = city;
			}
		}
		reader.ReadEndElement("Cities");

		int assimilatedFactionCount = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("AssimilatedFactions");
		this.assimilatedFactions.Clear();
		for (int factionIndex = 0; factionIndex < assimilatedFactionCount; factionIndex++)
		{
			string factionName = reader.ReadElementString("AssimilatedFaction");

			// Names missing from the faction database are dropped rather than stored as null
			// entries.
			Faction faction = FactionDatabase.GetValue(factionName);
			if (faction != null)
			{
				this.assimilatedFactions.Add(faction);
			}
		}
		reader.ReadEndElement("AssimilatedFactions");

		if (reader.IsStartElement("EncounteredMinorFactions"))
		{
			int numberOfMinorFactions = reader.GetAttribute<int>("Count");
			reader.ReadStartElement("EncounteredMinorFactions");
			this.encounteredMinorFaction.Clear();
			for (int i = 0; i < numberOfMinorFactions; i++)
			{
				var minorFactionName = reader.ReadElementString("MinorFaction");
				if (!string.IsNullOrEmpty(minorFactionName))
				{
					this.encounteredMinorFaction.Add(minorFactionName);
				}
			}

			reader.ReadEndElement("EncounteredMinorFactions");
		}

		if (reader.IsStartElement("FirstAssimilableMinorFactions"))
		{
			int alreadyNotifyForAssimilationCount = reader.GetAttribute<int>("Count");
			reader.ReadStartElement("FirstAssimilableMinorFactions");
			this.alreadyNotifyForAssimilation.Clear();
			for (int i = 0; i < alreadyNotifyForAssimilationCount; i++)
			{
				var minorFactionName = reader.ReadElementString("MinorFaction");
				if (!string.IsNullOrEmpty(minorFactionName))
				{
					this.alreadyNotifyForAssimilation.Add(minorFactionName);
				}
			}

			reader.ReadEndElement("FirstAssimilableMinorFactions");
		}
	}

	/// <summary>
	/// Writes the four elements that ReadXml expects, each with a Count attribute before its
	/// children; the main city is stored by GUID, zero when there is none.
	/// </summary>
	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteStartElement("Cities");
		writer.WriteAttributeString<int>("Count", this.cities.Count);
		if (MainCity == null)
			writer.WriteAttributeString<ulong>("MainCityGuid", (ulong)GameEntityGUID.Zero);
		else
			writer.WriteAttributeString<ulong>("MainCityGuid", (ulong)MainCity.GUID);
		for (int index = 0; index < this.cities.Count; index++)
		{
			IXmlSerializable xmlSerializable = this.cities[index];
			writer.WriteElementSerializable<IXmlSerializable>(ref xmlSerializable);
		}
		writer.WriteEndElement();

		writer.WriteStartElement("AssimilatedFactions");
		writer.WriteAttributeString<int>("Count", this.assimilatedFactions.Count);
		for (int index = 0; index < this.assimilatedFactions.Count; index++)
		{
			writer.WriteElementString<StaticString>("AssimilatedFaction", this.assimilatedFactions[index].Name);
		}
		writer.WriteEndElement();

		writer.WriteStartElement("EncounteredMinorFactions");
		writer.WriteAttributeString<int>("Count", this.encounteredMinorFaction.Count);
		for (int i = 0; i < this.encounteredMinorFaction.Count; i++)
		{
			writer.WriteElementString("MinorFaction", this.encounteredMinorFaction[i].ToString());
		}
		writer.WriteEndElement();

		writer.WriteStartElement("FirstAssimilableMinorFactions");
		writer.WriteAttributeString<int>("Count", this.alreadyNotifyForAssimilation.Count);
		for (int i = 0; i < this.alreadyNotifyForAssimilation.Count; i++)
		{
			writer.WriteElementString("MinorFaction", this.alreadyNotifyForAssimilation[i].ToString());
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// Read-only wrapper over the live list, so later assimilations show through it.
	/// </summary>
	public ReadOnlyCollection<Faction> AssimilatedFactions
	{
		get
		{
			return this.assimilatedFactions.AsReadOnly();
		}
	}

	/// <summary>
	/// Evaluates the registry assimilation formula against the empire's simulation object. Tokens
	/// and context are created on first use and shared statically; OnRelease clears the context so
	/// the next game parses the formula again. The result is a positive cost, which callers negate
	/// before asking the treasury.
	/// </summary>
	public static float GetAssimilationCost(Cyrotor.Unity.Game.Empire empire)
	{
		if (DepartmentOfTheInterior.assimilationInterpreterContext == null)
		{
			DepartmentOfTheInterior.assimilationInterpreterContext = new InterpreterContext(null);

			string assimilationFormula = Runtime.Registry.GetValue<string>("Gameplay/Agencies/DepartmentOfTheInterior/AssimilationFormula");
			DepartmentOfTheInterior.assimilationFormulaTokens = Interpreter.InfixTransform(assimilationFormula);
		}

		// Rebound on every call because the context is shared between empires.
		DepartmentOfTheInterior.assimilationInterpreterContext.SimulationObject = empire.SimulationObject;

		return (float)Interpreter.Execute(DepartmentOfTheInterior.assimilationFormulaTokens, DepartmentOfTheInterior.assimilationInterpreterContext);
	}

	/// <summary>
	/// Costs are passed negated to the treasury in this class, so this asks whether EmpirePoint can
	/// cover a withdrawal of one assimilation.
	/// </summary>
	public bool CanAffordAssimilation()
	{
		float amount = -DepartmentOfTheInterior.GetAssimilationCost(this.Empire);
		return this.departmentOfTheTreasury.IsTransferOfResourcePossible(this.Empire, "EmpirePoint", ref amount);
	}

	/// <summary>
	/// Appends to the caller's list, without clearing it, the minor empires of this empire's city
	/// regions that have at least one pacified village, skipping factions already present by name.
	/// </summary>
	public void GetAssimilableMinorEmpires(ref List<MinorEmpire> assimilableMinorEmpires)
	{
		for (int index = 0; index < cities.Count; index++)
		{
			var minorEmpire = cities[index].Region.MinorEmpire;
			if (minorEmpire != null)
			{
				var agency = minorEmpire.GetAgency<BarbarianCouncil>();
				if (agency.HasAtLeastOneVillagePacified && !assimilableMinorEmpires.Exists(match => match.Faction.Name == cities[index].Region.MinorEmpire.Faction.Name))
				{
					assimilableMinorEmpires.Add(cities[index].Region.MinorEmpire);
				}
			}
		}
	}

	/// <summary>
	/// Matches by faction name, not by reference.
	/// </summary>
	public bool IsAssimilated(Faction faction)
	{
		return this.assimilatedFactions.Exists((Faction match) => match.Name == faction.Name);
	}

	/// <summary>
	/// Keeps a city's progress toward its next population level when population changes outside
	/// ComputeCityPopulation. With a previous population above zero, the fraction between the old
	/// limits is carried to the new ones: if the formula gave 30 and 50 around 3 population, the
	/// stock were 40 (half way), and 50 and 80 around 4, the target is 50 + 1 + 15 = 66, so 26 is
	/// transferred. From zero population the target is the new limit plus one.
	/// </summary>
	public void ForceGrowthToCurrentPopulation(City city, float previousPopulation)
	{
		city.Refresh(true);
		float population = city.GetPropertyValue(SimulationProperties.Population);
		// An unchanged population leaves the stock alone, and VerifyOverallPopulation is skipped
		// as well in that case.
		if (population == previousPopulation)
		{
			return;
		}

		DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		if (departmentOfTheTreasury != null)
		{
			// 1. Calcul de la valeur de croissance actuelle.
			float actualGrowth;
			departmentOfTheTreasury.TryGetResourceStockValue(city, DepartmentOfTheTreasury.Resources.CityGrowth, out actualGrowth, false);

			// 2. Si la population de départ est différente de 0, on applique la règle de 3.
			float expectedGrowth = 0f;
			float growthLimit = DepartmentOfTheInterior.ComputeGrowthLimit(population) + 1f;
			if (previousPopulation > 0f)
			{
				float minGrowth = DepartmentOfTheInterior.ComputeGrowthLimit(previousPopulation);
				float maxGrowth = DepartmentOfTheInterior.ComputeGrowthLimit(previousPopulation + 1f);
				float percentActualGrowth = (actualGrowth - minGrowth) / (maxGrowth - minGrowth);

				expectedGrowth = percentActualGrowth * (DepartmentOfTheInterior.ComputeGrowthLimit(population + 1f) - DepartmentOfTheInterior.ComputeGrowthLimit(population));
				growthLimit += expectedGrowth;
			}

			// 3. on transfert le best d'activité sur la ville.
			float bestActivity = growthLimit - actualGrowth;
			departmentOfTheTreasury.TryTransferResources(city, DepartmentOfTheTreasury.Resources.CityGrowth, bestActivity);
		}

		// Specialties are redistributed for the new total once the stock is fixed.
		VerifyOverallPopulation(city);
	}

	/// <summary>
	/// Parents the region's pacified villages to the city and grants the faction's pacification
	/// descriptor when at least one is pacified. Villages already parented to this city are counted
	/// but not added again. For an assimilated faction the minor empire also becomes a child of
	/// this empire, and the assimilable notification is sent once per faction name.
	/// </summary>
	public void BindMinorFactionToCity(City city, MinorEmpire minorEmpire)
	{
		if (minorEmpire == null)
		{
			return;
		}

		BarbarianCouncil barbarianCouncil = minorEmpire.GetAgency<BarbarianCouncil>();
		int numberOfPacifiedVillages = 0;
		for (int index = 0; index < barbarianCouncil.Villages.Count; index++)
		{
			if (!barbarianCouncil.Villages[index].HasBeenPacified)
			{
				continue;
			}

			numberOfPacifiedVillages++;
			if (barbarianCouncil.Villages[index].PointOfInterest.SimulationObject.Parent == city.SimulationObject)
			{
				continue;
			}

			city.AddChild(barbarianCouncil.Villages[index].PointOfInterest);
			barbarianCouncil.Villages[index].PointOfInterest.Empire = city.Empire;
		}

		if (numberOfPacifiedVillages > 0)
		{
			SimulationDescriptor simulationDescriptor = this.SimulationDescriptorDatabase.GetValue(minorEmpire.MinorFaction.CityPacificationDescriptor);
			if (simulationDescriptor != null)
			{
				city.SwapDescriptor(simulationDescriptor);
			}

			if (this.IsAssimilated(minorEmpire.MinorFaction) && minorEmpire.SimulationObject.Parent != base.Empire.SimulationObject)
			{
				base.Empire.AddChild(minorEmpire);
			}

			if (!this.alreadyNotifyForAssimilation.Contains(minorEmpire.MinorFaction.Name))
			{
				this.alreadyNotifyForAssimilation.Add(minorEmpire.MinorFaction.Name);
				this.EventService.Notify(new EventMinorFactionAssimilable(base.Empire, minorEmpire.MinorFaction));
			}
		}
	}

	/// <summary>
	/// Reverse of BindMinorFactionToCity. Callers in this class run RemoveCity first, so the scan
	/// over cities sees only the empire's other cities; if none of their regions has a pacified
	/// village of the same faction, the faction is deassimilated and its traits released.
	/// </summary>
	public void UnbindMinorEmpireToCity(City city, MinorEmpire minorEmpire)
	{
		if (minorEmpire == null)
		{
			return;
		}

		BarbarianCouncil barbarianCouncil = minorEmpire.GetAgency<BarbarianCouncil>();
		bool hasPacifiedVillage = false;
		for (int index = 0; index < barbarianCouncil.Villages.Count; index++)
		{
			if (barbarianCouncil.Villages[index].HasBeenPacified)
			{
				hasPacifiedVillage = true;
				city.RemoveChild(barbarianCouncil.Villages[index].PointOfInterest);
				barbarianCouncil.Villages[index].PointOfInterest.Empire = null;
			}
		}

		city.RemoveDescriptorByType(minorEmpire.MinorFaction.CityPacificationDescriptor);

		if (hasPacifiedVillage && this.IsAssimilated(minorEmpire.MinorFaction))
		{
			base.Empire.RemoveChild(minorEmpire);

			bool noMorePacifiedVillage = true;
			for (int index = 0; index < cities.Count; index++)
			{
				if (cities[index].Region.MinorEmpire != null && cities[index].Region.MinorEmpire.Faction.Name == minorEmpire.Faction.Name)
				{
					barbarianCouncil = cities[index].Region.MinorEmpire.GetAgency<BarbarianCouncil>();
					if (barbarianCouncil.HasAtLeastOneVillagePacified)
					{
						noMorePacifiedVillage = false;
						break;
					}
				}
			}

			if (noMorePacifiedVillage)
			{
				this.DeassimilateFaction(minorEmpire.Faction);
			}
		}
	}

	/// <summary>
	/// A name the faction database lacks does nothing, and so does a faction that is not a
	/// MinorFaction, through the null check of the next overload.
	/// </summary>
	private void AssimilateMinorFaction(StaticString minorFactionName)
	{
		if (!this.FactionDatabase.ContainsKey(minorFactionName))
		{
			return;
		}

		MinorFaction minorFaction = this.FactionDatabase.GetValue(minorFactionName) as MinorFaction;
		this.AssimilateMinorFaction(minorFaction);
	}

	/// <summary>
	/// Adds the faction once (a name already present is ignored), parents its minor empires that
	/// have pacified villages in this empire's city regions, counts and applies its traits, unlocks
	/// unit designs and raises AssimilatedFactionsCollectionChanged.
	/// </summary>
	private void AssimilateMinorFaction(MinorFaction minorFaction)
	{
		if (minorFaction == null)
		{
			return;
		}

		if (this.assimilatedFactions.Exists((Faction match) => match.Name == minorFaction.Name))
		{
			return;
		}

		this.assimilatedFactions.Add(minorFaction);
		this.AssimilateMinorFactionEmpires(minorFaction);
		this.AssimilateMinorFactionTraits(minorFaction, true);

		var departmentOfDefense = base.Empire.GetAgency<DepartmentOfDefense>();
		if (departmentOfDefense != null)
		{
			departmentOfDefense.UnlockUnitDesign();
		}

		this.OnAssimilatedFactionsCollectionChanged(minorFaction, CollectionChangeAction.Add);
	}

	/// <summary>
	/// Parents each minor empire of the faction found in one of this empire's city regions with at
	/// least one pacified village.
	/// </summary>
	private void AssimilateMinorFactionEmpires(Faction faction)
	{
		for (int index = 0; index < cities.Count; index++)
		{
			if (cities[index].Region.MinorEmpire != null && cities[index].Region.MinorEmpire.Faction.Name == faction.Name)
			{
				var barbarianCouncil = cities[index].Region.MinorEmpire.GetAgency<BarbarianCouncil>();
				if (barbarianCouncil.HasAtLeastOneVillagePacified)
				{
					base.Empire.AddChild(cities[index].Region.MinorEmpire);
				}
			}
		}
	}

	/// <summary>
	/// Counts each assimilation trait; a trait's descriptors reach the empire only when the trait
	/// is new (count 0 to 1) and applyFactionTraitsDescriptors is true. OnLoadGame passes false, so
	/// a load rebuilds the counts without adding descriptors. A trait the empire's own faction
	/// already has goes from 1 to 2 and adds nothing.
	/// </summary>
	private void AssimilateMinorFactionTraits(MinorFaction minorFaction, bool applyFactionTraitsDescriptors = false)
	{
		if (minorFaction == null)
		{
			return;
		}

		if (minorFaction.AssimilationTraits == null)
		{
			return;
		}

		foreach (FactionTrait trait in FactionTrait.EnumerableTraits(minorFaction.AssimilationTraits).ToArray())
		{
			if (trait == null)
			{
				continue;
			}

			if (!factionTraitReferenceCount.ContainsKey(trait))
			{
				factionTraitReferenceCount.Add(trait, 1);
				if (applyFactionTraitsDescriptors && trait.SimulationDescriptorReferences != null)
				{
					for (int referenceIndex = 0; referenceIndex < trait.SimulationDescriptorReferences.Length; referenceIndex++)
					{
						SimulationDescriptor simulationDescriptor;
						if (this.SimulationDescriptorDatabase.TryGetValue((StaticString)trait.SimulationDescriptorReferences[referenceIndex], out simulationDescriptor))
						{
							base.Empire.AddDescriptor(simulationDescriptor, false);
						}
					}
				}
			}
			else
			{
				factionTraitReferenceCount[trait]++;
			}
		}
	}

	/// <summary>
	/// Raises AssimilatedFactionsCollectionChanged with the faction as the changed element.
	/// </summary>
	private void OnAssimilatedFactionsCollectionChanged(Faction faction, CollectionChangeAction action)
	{
		if (AssimilatedFactionsCollectionChanged != null)
		{
			AssimilatedFactionsCollectionChanged(this, new CollectionChangeEventArgs(action, faction));
		}
	}

	/// <summary>
	/// Runs on each visibility refresh but acts only for this empire. For each minor empire not yet
	/// flagged as encountered by this empire, a faction name remembered from a save sets the flag
	/// quietly; otherwise the first visible village sets it, records the name and raises a
	/// discovery event. Major empire discovery follows.
	/// </summary>
	private void VisibilityService_VisibilityRefreshed(object sender, VisibilityRefreshedEventArgs args)
	{
		if (args.Empire != base.Empire)
		{
			return;
		}

		Game game = this.GameService.Game as Game;
		Empire empire = base.Empire as Empire;
		for (int index = 0; index < game.Empires.Length; index++)
		{
			MinorEmpire minorEmpire = game.Empires[index] as MinorEmpire;
			// Minor empires keep a bit mask of the empires that have encountered them, one bit per
			// empire through Bits.
			if (minorEmpire == null || (minorEmpire.AlreadyEncounteredEmpires & base.Empire.Bits) != 0)
			{
				continue;
			}

			// Names restored by ReadXml set the flag again without a second discovery event.
			for (int i = 0; i < this.encounteredMinorFaction.Count; i++)
			{
				if (this.encounteredMinorFaction[i] == minorEmpire.MinorFaction.Name)
				{
					minorEmpire.AlreadyEncounteredEmpires |= base.Empire.Bits;
					break;
				}
			}

			if ((minorEmpire.AlreadyEncounteredEmpires & base.Empire.Bits) != 0)
			{
				continue;
			}

			BarbarianCouncil barbarianCouncil = game.Empires[index].GetAgency<BarbarianCouncil>();
			if (barbarianCouncil == null)
			{
				continue;
			}

			for (int villageIndex = 0; villageIndex < barbarianCouncil.Villages.Count; villageIndex++)
			{
				if (this.VisibilityService.IsWorldPositionVisibleFor(barbarianCouncil.Villages[villageIndex].WorldPosition, empire))
				{
					minorEmpire.AlreadyEncounteredEmpires |= base.Empire.Bits;
					this.encounteredMinorFaction.Add(minorEmpire.MinorFaction.Name);
					this.EventService.Notify(new EventMinorFactionDiscovery(base.Empire, minorEmpire.MinorFaction, barbarianCouncil.Villages[villageIndex].WorldPosition));
					break;
				}
			}
		}

		this.DiscoverMajorEmpires(game, empire);
	}

	/// <summary>
	/// The first army, city or district of another major empire that the empire sees is their first contact: the
	/// server's logic posts it once for the pair (OrderNotifyEmpireDiscovery), while they still hold no relation.
	/// </summary>
	private void DiscoverMajorEmpires(Game game, Empire empire)
	{
		// Only the server side posts discovery orders; without a server controller the method
		// returns at once.
		if (empire.PlayerControllers.Server == null)
		{
			return;
		}

		DepartmentOfForeignAffairs foreignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
		foreach (MajorEmpire other in game.Empires.OfType<MajorEmpire>())
		{
			// Skips this empire itself, empires already posted by this instance, and empires with
			// which a relation other than Unknown already exists.
			if (other == empire || (this.majorEmpiresDiscoveredBits & other.Bits) != 0 || foreignAffairs.GetDiplomaticRelation(other).State.Name != DiplomaticRelationState.Names.Unknown)
			{
				continue;
			}

			// Positions are gathered lazily: the other empire's armies, then each of its cities'
			// centre and districts, and the first valid visible one triggers the order.
			IEnumerable<WorldPosition> positions = other.GetAgency<DepartmentOfDefense>().Armies.Select(army => army.WorldPosition);
			foreach (City city in other.GetAgency<DepartmentOfTheInterior>().Cities)
			{
				positions = positions.Concat(new[] { city.WorldPosition }).Concat(city.Districts.Select(district => district.WorldPosition));
			}

			foreach (WorldPosition position in positions)
			{
				if (position.IsValid && this.VisibilityService.IsWorldPositionVisibleFor(position, empire))
				{
					this.majorEmpiresDiscoveredBits |= other.Bits;
					// The bit is set before posting so later refreshes skip this pair.
					empire.PlayerControllers.Server.PostOrder(new OrderNotifyEmpireDiscovery(empire.Index, other.Index, position));
					break;
				}
			}
		}
	}

	/// <summary>
	/// These databases and services are assigned in OnInitialize and set back to null in OnRelease.
	/// </summary>
	IDatabase<FactionTrait> FactionTraitDatabase {get; set;}

	IDatabase<Faction> FactionDatabase { get; set; }

	[Service]
	IEventService EventService { get; set; }

	/// <summary>
	/// Gets the <see cref="IGameEntityRepositoryService"/> instance of the current running game instance.
	/// </summary>
	[Ancillary]
	IGameEntityRepositoryService GameEntityRepositoryService { get; set; }

	/// <summary>
	/// Gets the <see cref="IGameService"/> service.
	/// </summary>
	[Service]
	IGameService GameService { get; set; }

	/// <summary>
	/// Gets the <see cref="IDatabase{SimulationDescriptor}"/> for the current running game.
	/// </summary>
	IDatabase<SimulationDescriptor> SimulationDescriptorDatabase { get; set; }

	/// <summary>
	/// Gets the <see cref="IDatabase{TerrainTypeMapping}"/> for the current running game.
	/// </summary>
	IDatabase<TerrainTypeMapping> TerrainTypeMappingDatabase { get; set; }

	/// <summary>
	/// Gets the <see cref="IDatabase{AnomalyTypeMapping}"/> for the current running game.
	/// </summary>
	IDatabase<AnomalyTypeMapping> AnomalyTypeMappingDatabase { get; set; }

	/// <summary>
	/// Gets the <see cref="IDatabase{BiomeTypeMapping}"/> for the current running game.
	/// </summary>
	IDatabase<BiomeTypeMapping> BiomeTypeMappingDatabase { get; set; }

	/// <summary>
	/// Gets the <see cref="IDatabase{RiverTypeMapping}"/> for the current running game.
	/// </summary>
	IDatabase<RiverTypeMapping> RiverTypeMappingDatabase { get; set; }

	/// <summary>
	/// Subscribed to for VisibilityRefreshed in OnInitialize and unsubscribed in OnRelease.
	/// </summary>
	IVisibilityService VisibilityService { get; set; }

	/// <summary>
	/// Gets the <see cref="IWorldPositionningService"/> of the current running game instance.
	/// </summary>
	[Ancillary]
	IWorldPositionningService WorldPositionningService { get; set; }

	/// <summary>
	/// Evaluates the registry growth formula with Population bound to the given value; tokens and
	/// context are static and built on the first call. ComputeCityPopulation compares a city's
	/// growth stock with this value for p and for p + 1, so it is the stock at which a city holds
	/// population p.
	/// </summary>
	public static float ComputeGrowthLimit(float population)
	{
		if (DepartmentOfTheInterior.growthInterpreterContext == null)
		{
			DepartmentOfTheInterior.growthInterpreterContext = new InterpreterContext(null);
			string growthFormula = Runtime.Registry.GetValue<string>("Gameplay/Agencies/DepartmentOfTheInterior/GrowthFormula");
			DepartmentOfTheInterior.growthFormulaTokens = Interpreter.InfixTransform(growthFormula);
		}

		// Re-registered before every evaluation because the context is shared by every caller.
		DepartmentOfTheInterior.growthInterpreterContext.Register("Population", population);

		return (float)Interpreter.Execute(DepartmentOfTheInterior.growthFormulaTokens, DepartmentOfTheInterior.growthInterpreterContext);
	}

	/// <summary>
	/// Refuses a region that already has a city and a tile that is not constructible for this
	/// empire; the mask has one bit per empire index, so index 2 gives 1 &lt;&lt; 2 = 4.
	/// </summary>
	public bool CanColonizeRegion(WorldPosition worldPosition, ArmyAction armyAction, bool silent = true)
	{
		Region region = WorldPositionningService.GetRegion(worldPosition);

		// a city already exist at this position
		if (region.City != null)
		{
			return false;
		}

		// player cannot create a city here (location or material reason)
		int checkMask = (int)1 << (int)this.Empire.Index;
		bool isConstructible = WorldPositionningService.IsConstructible(worldPosition, checkMask);
		if (!isConstructible)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Turn-end growth: compares the city's growth stock with the limits around its population and
	/// steps population by one until the stock lies between them, keeping at least 1. Each step
	/// also moves one specialist through MovePopulation; base values are then written back and, if
	/// the total changed, listeners are told. E.g. population 3, stock 55, limits 30 and 50: step
	/// up to 4, new limits 50 and 80, stop.
	/// </summary>
	public void ComputeCityPopulation(City city, bool notifyEventPopulationModified = false)
	{
		city.Refresh(false);

		// shortcuts
		float originalPopulation = city.GetPropertyValue(SimulationProperties.Population);
		float basePopulation = city.GetPropertyBaseValue(SimulationProperties.Population);
		// finalPopulation keeps the starting value while originalPopulation is stepped, so the
		// event below receives the old total then the new one.
		float finalPopulation = originalPopulation;

		float cityGrowthStock;
		departmentOfTheTreasury.TryGetResourceStockValue(city, DepartmentOfTheTreasury.Resources.CityGrowth, out cityGrowthStock, false);

		float growthMin;
		float growthMax;
		GetGrowthLimits(originalPopulation, out growthMin, out growthMax);

		// add cases
		for (int index = 0; index < this.specializedPopulations.Count; index++)
		{
			this.specializedPopulations[index].Value = city.GetPropertyValue(this.specializedPopulations[index].PropertyName);
		}

		// update bases !
		int modifier = 0;
		// The first test grows on reaching the upper limit (>=) while the loop test below grows
		// only on exceeding it (>); a stock set exactly to the upper limit, as
		// BuyOutPopulationProcessor does, gives one step.
		if (cityGrowthStock < growthMin)
		{
			modifier = -1;
		}
		else if (cityGrowthStock >= growthMax)
		{
			modifier = 1;
		}

		// Add or Remove population.
		float efficiencyLimit = city.GetPropertyValue(SimulationProperties.PopulationEfficiencyLimit);
		while (modifier != 0)
		{
			// modify population
			originalPopulation += modifier;

			// A step down to zero is reset to 1 and ends the loop before the base value and
			// specialties change.
			if (originalPopulation <= 0)
			{
				// Cities need at least 1 pop
				originalPopulation = 1;
				break;
			}

			// The base value carries the step so that SetPropertyBaseValue below stores it.
			basePopulation += modifier;

			this.MovePopulation(modifier, efficiencyLimit);

			// get new growth limits
			GetGrowthLimits(originalPopulation, out growthMin, out growthMax);

			// update while test
			modifier = 0;
			if (cityGrowthStock < growthMin)
			{
				modifier = -1;
			}
			else if (cityGrowthStock > growthMax)
			{
				modifier = 1;
			}
		}

		// update the base property
		city.SetPropertyBaseValue(SimulationProperties.Population, basePopulation);

		// update cases
		for (int index = 0; index < this.specializedPopulations.Count; index++)
		{
			city.SetPropertyBaseValue(this.specializedPopulations[index].PropertyName, this.specializedPopulations[index].Value);
		}

		city.Refresh(false);

		// Listeners are told only when the total moved; notifyEventPopulationModified is true from
		// the turn-end pass and false from buyout and sacrifice.
		if (System.Math.Abs(originalPopulation - finalPopulation) > float.Epsilon)
		{
			// cool ui
			if (PopulationRepartitionChanged != null)
			{
				PopulationRepartitionChanged(this, new PopulationRepartitionEventArgs(city));
			}

			if (notifyEventPopulationModified)
			{
				this.EventService.Notify(new EventPopulationModified(Empire, city, finalPopulation, originalPopulation));
			}
		}
	}

	/// <summary>
	/// Builds a CityImprovement entity with the given GUID, hands it to the repository's Swap, and
	/// stacks the ClassImprovement descriptor and then the element's non-null descriptors. A
	/// constructible that is not a CityImprovementDefinition leaves the improvement's definition
	/// null.
	/// </summary>
	public CityImprovement CreateCityImprovement(ConstructibleElement constructibleElement, GameEntityGUID cityImprovementGUID)
	{
		CityImprovementDefinition cityImprovementDefinition = constructibleElement as CityImprovementDefinition;
		CityImprovement cityImprovement = new CityImprovement(cityImprovementGUID) { CityImprovementDefinition = cityImprovementDefinition, };
		GameEntityRepositoryService.Swap(cityImprovement);

		var simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
		if (simulationDescriptorDatabase != null)
		{
			SimulationDescriptor simulationDescriptor = null;
			if (simulationDescriptorDatabase.TryGetValue("ClassImprovement", out simulationDescriptor))
			{
				cityImprovement.AddDescriptor(simulationDescriptor, false);
			}
		}

		for (int index = 0; index < constructibleElement.Descriptors.Length; index++)
		{
			SimulationDescriptor simulationDescriptor = constructibleElement.Descriptors[index];
			if (simulationDescriptor == null)
			{
				continue;
			}

			cityImprovement.AddDescriptor(simulationDescriptor, false);
		}

		return cityImprovement;
	}

	/// <summary>
	/// Founds the empire's starting city: a centre district plus an exploitation district on each
	/// of the six neighbours that is valid, in the same region and exploitable. The city starts at
	/// base population 3, gets a production queue and is added, then its growth stock is raised to
	/// the limit for its population so it begins at the bottom of that level. GUIDs are generated
	/// here directly rather than carried by an order.
	/// </summary>
	public void CreateMainCityAtWorldPosition(WorldPosition worldPosition)
	{
		Region region = WorldPositionningService.GetRegion(worldPosition);

		GameEntityGUID cityGuid = GameEntityRepositoryService.GenerateGUID();
		GameEntityGUID districtGuid = GameEntityRepositoryService.GenerateGUID();
		byte terrainType = WorldPositionningService.GetTerrainType(worldPosition);
		StaticString terrainTypeName = WorldPositionningService.GetTerrainTypeMappingName(terrainType);
		byte biomeType = WorldPositionningService.GetBiomeType(worldPosition);
		StaticString biomeTypeName = WorldPositionningService.GetBiomeTypeMappingName(biomeType);
		byte anomalyType = WorldPositionningService.GetAnomalyType(worldPosition);
		StaticString anomalyTypeName = WorldPositionningService.GetAnomalyTypeMappingName(anomalyType);
		short riverId = WorldPositionningService.GetRiverId(worldPosition);
		StaticString riverTypeName = WorldPositionningService.GetRiverTypeMappingName(riverId);
		City city = this.CreateCity(cityGuid, worldPosition, districtGuid, terrainTypeName, biomeTypeName, anomalyTypeName, riverTypeName);

		int count = DepartmentOfTheInterior.MaximumNumberOfNeighbourTiles;
		for (int index = 0; index < count; index++)
		{
			WorldPosition neighbourWorldPosition = WorldPositionningService.GetNeighbourTile(worldPosition, (WorldOrientation)index, 1);
			if (!neighbourWorldPosition.IsValid)
			{
				continue;
			}

			int neighbourRegionIndex = WorldPositionningService.GetRegionIndex(neighbourWorldPosition);
			if (region.Index != neighbourRegionIndex)
			{
				continue;
			}

			bool isExploitable = WorldPositionningService.IsExploitable(neighbourWorldPosition, 0);
			if (!isExploitable)
			{
				continue;
			}

			GameEntityGUID neighbourDistrictGuid = GameEntityRepositoryService.GenerateGUID();
			terrainType = WorldPositionningService.GetTerrainType(neighbourWorldPosition);
			terrainTypeName = WorldPositionningService.GetTerrainTypeMappingName(terrainType);
			biomeType = WorldPositionningService.GetBiomeType(neighbourWorldPosition);
			biomeTypeName = WorldPositionningService.GetBiomeTypeMappingName(biomeType);
			anomalyType = WorldPositionningService.GetAnomalyType(neighbourWorldPosition);
			anomalyTypeName = WorldPositionningService.GetAnomalyTypeMappingName(anomalyType);
			riverId = WorldPositionningService.GetRiverId(neighbourWorldPosition);
			riverTypeName = WorldPositionningService.GetRiverTypeMappingName(riverId);
			District district =  this.CreateDistrict(neighbourDistrictGuid, neighbourWorldPosition, DistrictType.Exploitation, terrainTypeName, biomeTypeName, anomalyTypeName, riverTypeName);
			city.AddDistrict(district);
		}

		// Initialize the city with very few pop.
		city.SetPropertyBaseValue(SimulationProperties.Population, 3f);

		// Add queue to the industry department.
		DepartmentOfIndustry departmentOfIndustry = base.Empire.GetAgency<DepartmentOfIndustry>();
		if (departmentOfIndustry != null)
		{
			departmentOfIndustry.AddQueueTo<City>(city);
		}

		this.AddCity(city);

		// E.g. if the formula gave 30 for 3 population and the stock were 0, a transfer of 30 is
		// made.
		float growthLimit = DepartmentOfTheInterior.ComputeGrowthLimit(city.GetPropertyValue(SimulationProperties.Population));
		float cityGrowthStock;
		departmentOfTheTreasury.TryGetResourceStockValue(city, DepartmentOfTheTreasury.Resources.CityGrowth, out cityGrowthStock, false);

		float bestActivity = growthLimit - cityGrowthStock;
		departmentOfTheTreasury.TryTransferResources(city, DepartmentOfTheTreasury.Resources.CityGrowth, bestActivity);

		MainCity = city;
	}

	/// <summary>
	/// Follows NextUpgradeName from the given definition and returns the last upgrade whose
	/// prerequisites pass. The walk stops on a missing or non-improvement element, on an upgrade
	/// named like the current best, or on one for another point-of-interest template.
	/// lastFailureFlags is overwritten on each step, so after the call it holds the flags of the
	/// last check made.
	/// </summary>
	public PointOfInterestImprovementDefinition GetBestImprovementDefinition(
		City city,
		PointOfInterest pointOfInterest,
		PointOfInterestImprovementDefinition bestPointOfInterestDefinition,
		List<StaticString> lastFailureFlags)
	{
		if (bestPointOfInterestDefinition == null)
		{
			return null;
		}

		// Search for a better, upgraded, improvement definition.
		DepartmentOfIndustry.ConstructibleElement nextConstructibleElement;
		PointOfInterestImprovementDefinition nextPointOfInterestImprovementDefinition = bestPointOfInterestDefinition;
		int costIteration = 0;
		while (!StaticString.IsNullOrEmpty(nextPointOfInterestImprovementDefinition.NextUpgradeName))
		{
			if (!this.departmentOfIndustry.ConstructibleElementDatabase.TryGetValue(nextPointOfInterestImprovementDefinition.NextUpgradeName, out nextConstructibleElement))
			{
				// Missing next upgrade constructible element in the department of industry constructible element database.
				break;
			}

			nextPointOfInterestImprovementDefinition = nextConstructibleElement as PointOfInterestImprovementDefinition;
			if (nextPointOfInterestImprovementDefinition == null)
			{
				break;
			}

			// Catches an upgrade naming the current best itself; longer upgrade cycles end at the
			// iteration cap below.
			if (nextPointOfInterestImprovementDefinition.Name == bestPointOfInterestDefinition.Name)
			{
				// upgrade is not possible
				break;
			}

			// An upgrade made for another point-of-interest template ends the search.
			if (nextPointOfInterestImprovementDefinition.PointOfInterestTemplateName != pointOfInterest.PointOfInterestDefinition.PointOfInterestTemplateName)
			{
				// if we found an upgrade, make sure this is a trully the same upgrade order
				break;
			}

			lastFailureFlags.Clear();
			DepartmentOfTheTreasury.CheckConstructiblePrerequisites(
				city,
				nextPointOfInterestImprovementDefinition,
				ref lastFailureFlags,
				new string[1]
				{
					ConstructionFlags.Prerequisite,
				});

			// A discarded upgrade is not taken, but its own NextUpgradeName is still followed, so
			// a later link can be chosen.
			if (lastFailureFlags.Contains(ConstructionFlags.Discard))
			{
				continue;
			}

			// Set the next constructible element has the current improvement definition to build.
			bestPointOfInterestDefinition = nextPointOfInterestImprovementDefinition;

			// Max iteration.
			costIteration++;
			// More than 20 accepted steps gives up and returns null.
			if (costIteration > 20)
			{
				bestPointOfInterestDefinition = null;
				break;
			}
		}

		return bestPointOfInterestDefinition;
	}

	/// <summary>
	/// Gets the <see cref="City"/> the closest to the specified <see cref="WorldPosition"/>.
	/// </summary>
	public City GetClosestCityFromWorldPosition(WorldPosition worldPosition, bool allowBesiegedCity = true)
	{
		int instance = int.MaxValue;
		int minDistance = int.MaxValue;
		City minCity = null;
		for (int index = 0; index < cities.Count; index++)
		{
			if (!allowBesiegedCity && cities[index].BesiegingEmpire != null)
			{
				continue;
			}

			instance = WorldPositionningService.GetDistance(cities[index].WorldPosition, worldPosition);
			if (instance < minDistance)
			{
				minCity = cities[index];
				minDistance = instance;
			}
		}
		return minCity;
	}

	/// <summary>
	/// Limits around population p are the stock needed for p and for p + 1. With a formula giving
	/// 30 and 50 for 3 and 4, a stock in [30, 50) keeps population 3 in ComputeCityPopulation.
	/// </summary>
	public void GetGrowthLimits(float population, out float minimumGrowth, out float maximumGrowth)
	{
		minimumGrowth = this.GetGrowthLimit(population);
		maximumGrowth = this.GetGrowthLimit(population + 1f);
	}

	/// <summary>
	/// Lists the region index of each city, in the GUID order of the city list.
	/// </summary>
	public void GetListOfRegionColonized(out List<int> listOfRegion)
	{
		listOfRegion = new List<int>();
		for (int index = 0; index < cities.Count; index++)
		{
			listOfRegion.Add(cities[index].Region.Index);
		}
	}

	/// <summary>
	/// Resolves databases and services, publishes them to the static fields if no instance has yet,
	/// wires sibling departments, turn passes, construction handlers and visibility, seeds trait
	/// counts from the empire's own faction and registers the five specialties.
	/// </summary>
	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();

		// The static copies are set only while still null, so the first instance to initialize
		// provides them to every static helper until OnRelease clears them.
		this.SimulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
		if (DepartmentOfTheInterior.SimulationDescriptorDatabaseStatic == null)
		{
			DepartmentOfTheInterior.SimulationDescriptorDatabaseStatic = this.SimulationDescriptorDatabase;
		}

		this.AnomalyTypeMappingDatabase = Databases.GetDatabase<AnomalyTypeMapping>(false);
		if (DepartmentOfTheInterior.AnomalyTypeMappingDatabaseStatic == null)
		{
			DepartmentOfTheInterior.AnomalyTypeMappingDatabaseStatic = this.AnomalyTypeMappingDatabase;
		}

		this.BiomeTypeMappingDatabase = Databases.GetDatabase<BiomeTypeMapping>(false);
		if (DepartmentOfTheInterior.BiomeTypeMappingDatabaseStatic == null)
		{
			DepartmentOfTheInterior.BiomeTypeMappingDatabaseStatic = this.BiomeTypeMappingDatabase;
		}

		this.RiverTypeMappingDatabase = Databases.GetDatabase<RiverTypeMapping>(false);
		if (DepartmentOfTheInterior.RiverTypeMappingDatabaseStatic == null)
		{
			DepartmentOfTheInterior.RiverTypeMappingDatabaseStatic = this.RiverTypeMappingDatabase;
		}

		this.TerrainTypeMappingDatabase = Databases.GetDatabase<TerrainTypeMapping>(false);
		if (DepartmentOfTheInterior.TerrainTypeMappingDatabaseStatic == null)
		{
			DepartmentOfTheInterior.TerrainTypeMappingDatabaseStatic = this.TerrainTypeMappingDatabase;
		}

		this.FactionTraitDatabase = Databases.GetDatabase<FactionTrait>(false);
		this.FactionDatabase = Databases.GetDatabase<Faction>(false);

		this.GameService = Services.GetService<IGameService>();
		this.GameEntityRepositoryService = GameService.Game.Services.GetService<IGameEntityRepositoryService>();

		this.WorldPositionningService = GameService.Game.Services.GetService<IWorldPositionningService>();

		if (DepartmentOfTheInterior.WorldPositionningServiceStatic == null)
		{
			DepartmentOfTheInterior.WorldPositionningServiceStatic = this.WorldPositionningService;
		}

		this.EventService = Services.GetService<IEventService>();

		this.departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		this.departmentOfForeignAffairs = base.Empire.GetAgency<DepartmentOfForeignAffairs>();
		this.departmentOfScience = base.Empire.GetAgency<DepartmentOfScience>();
		this.departmentOfScience.TechnologyUnlocked += this.DepartmentOfScience_TechnologyUnlocked;
		this.departmentOfIndustry = base.Empire.GetAgency<DepartmentOfIndustry>();

		// The trailing arrays name other passes: the population pass lists CollectResources and
		// ComputeCityProduction, the defense pass lists ComputeCityPopulation, and both unit
		// passes list ComputeCityDefensePoint.
		base.Empire.RegisterPass("GameClientState_Turn_End", "ComputeCityPopulation", new Agency.Action(this.GameClient_Turn_End_ComputeCityPopulation), new string[]
		{
			"CollectResources",
			"ComputeCityProduction",
		});

		base.Empire.RegisterPass("GameClientState_Turn_End", "ComputeCityDefensePoint", new Agency.Action(this.GameClient_Turn_End_ComputeCityDefensePoint), new string[]
		{
			"ComputeCityPopulation",
		});

		base.Empire.RegisterPass("GameClientState_Turn_End", "CityUnitExperiencePerTurnGain", new Agency.Action(this.GameClientState_Turn_End_UnitExperiencePerTurnGain), new string[]
		{
			"ComputeCityDefensePoint",
		});

		base.Empire.RegisterPass("GameClientState_Turn_End", "CityUnitHealthPerTurnGain", new Agency.Action(this.GameClientState_Turn_End_UnitHealthPerTurnGain), new string[]
		{
			"ComputeCityDefensePoint",
		});

		base.Empire.RegisterPass("GameClientState_Turn_End", "PopulationBuyoutCooldown", this.GameClientState_Turn_End_PopulationBuyoutCooldown, new string[]
		{
		});

		// These two run in server states: razing when a turn begins, posting queued district
		// extensions once a turn has ended.
		base.Empire.RegisterPass("GameServerState_Turn_Begin", "DestroyRazedCities", this.GameServerState_Turn_Begin_DestroyRazedCities, new string[] { });
		base.Empire.RegisterPass("GameServerState_Turn_Ended", "ExecutePendingExtension", this.GameServerState_Turn_Ended_ExecutePendingExtension, new string[] { });

		this.departmentOfIndustry.AddConstructionChangeEventHandler<BoosterGeneratorDefinition>(DepartmentOfIndustry_BoosterGeneratorConstructionChange);
		this.departmentOfIndustry.AddConstructionChangeEventHandler<CityConstructibleActionDefinition>(DepartmentOfIndustry_CityConstructibleActionConstructionChange);
		this.departmentOfIndustry.AddConstructionChangeEventHandler<CityImprovementDefinition>(DepartmentOfIndustry_CityImprovementConstructionChange);
		this.departmentOfIndustry.AddConstructionChangeEventHandler<DistrictImprovementDefinition>(DepartmentOfIndustry_DistrictImprovementConstructionChange);
		this.departmentOfIndustry.AddConstructionChangeEventHandler<PointOfInterestImprovementDefinition>(DepartmentOfIndustry_PointOfInterestImprovementConstructionChange);

		Empire empire = Empire as Empire;
		// Each trait of the empire's own faction starts at 1, so deassimilating a minor faction
		// that shares it does not drop it to zero.
		this.factionTraitReferenceCount = new Dictionary<FactionTrait, int>();

		var factionTraits = Faction.EnumerableTraits(empire.Faction);
		foreach(var trait in factionTraits)
		{
			factionTraitReferenceCount.Add(trait, 1);
		}

		// Priorities 0 to 4 break ties in MovePopulation's sorts, lower first, so food wins a tie
		// and city points lose it.
		this.specializedPopulations.Add(new SpecializedPopulation(SimulationProperties.FoodPopulation, SimulationProperties.BaseFoodPerPopulation, 0));
		this.specializedPopulations.Add(new SpecializedPopulation(SimulationProperties.IndustryPopulation, SimulationProperties.BaseIndustryPerPopulation, 1));
		this.specializedPopulations.Add(new SpecializedPopulation(SimulationProperties.SciencePopulation, SimulationProperties.BaseSciencePerPopulation, 2));
		this.specializedPopulations.Add(new SpecializedPopulation(SimulationProperties.DustPopulation, SimulationProperties.BaseDustPerPopulation, 3));
		this.specializedPopulations.Add(new SpecializedPopulation(SimulationProperties.CityPointPopulation, SimulationProperties.BaseCityPointPerPopulation, 4));

		this.VisibilityService = GameService.Game.Services.GetService<IVisibilityService>();
		this.VisibilityService.VisibilityRefreshed += this.VisibilityService_VisibilityRefreshed;
	}

    protected override IEnumerator OnLoad()
    {
		yield return base.OnLoad();
    }

    /// <summary>
    /// Rebuilds links after a load. It registers each city, district, improvement and unit with the
    /// repository, recomputes district separations, re-attaches points of interest revealed by
    /// research or an improvement, binds minor factions again and respecializes population; then it
    /// parents the assimilated factions' minor empires again and recounts their traits without
    /// adding descriptors.
    /// </summary>
    protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
    {
        yield return base.OnLoadGame(game);

		for (int index = 0; index < cities.Count; index++)
		{
			var city = cities[index];
			GameEntityRepositoryService.Register(city);
			for (int tileIndex = 0; tileIndex < city.Districts.Count; tileIndex++)
			{
				var district = city.Districts[tileIndex];
				this.UpdateDistrictSeparations(city, district);
				GameEntityRepositoryService.Register(district);
			}

			var cityImprovements = city.CityImprovements;
			for (int cityImprovementIndex = 0; cityImprovementIndex < cityImprovements.Count; cityImprovementIndex++)
			{
				var cityImprovement = cityImprovements[cityImprovementIndex];
				GameEntityRepositoryService.Register(cityImprovement);
			}

			foreach (var unit in city.Units)
			{
				GameEntityRepositoryService.Register(unit);
			}

			for (int pointOfInterestIndex = 0; pointOfInterestIndex < city.Region.PointOfInterests.Length; pointOfInterestIndex++)
			{
				string technologyName;
				if (city.Region.PointOfInterests[pointOfInterestIndex].PointOfInterestDefinition.TryGetValue("VisibilityTechnology", out technologyName))
				{
					if (city.Region.PointOfInterests[pointOfInterestIndex].PointOfInterestImprovement == null && departmentOfScience.GetTechnologyState(technologyName) != DepartmentOfScience.ConstructibleElement.State.Researched)
					{
						continue;
					}
					else
					{
						// Unlike AddCity, villages are not excluded here, and points without a
						// VisibilityTechnology property are not attached by this loop.
						if(!city.SimulationObject.Children.Contains(city.Region.PointOfInterests[pointOfInterestIndex]))
						{
							city.AddChild(city.Region.PointOfInterests[pointOfInterestIndex]);
							city.Region.PointOfInterests[pointOfInterestIndex].Empire = Empire as Empire;
						}
					}
				}
			}

			this.BindMinorFactionToCity(city, city.Region.MinorEmpire);

			VerifyOverallPopulation(city);
		}

		for (int index = 0; index < assimilatedFactions.Count; index++)
		{
			var minorFaction = assimilatedFactions[index] as MinorFaction;
			AssimilateMinorFactionEmpires(minorFaction);
			AssimilateMinorFactionTraits(minorFaction);
		}

		// Unit designs are unlocked again when at least one faction is assimilated, as
		// AssimilateMinorFaction does.
		if(assimilatedFactions.Count > 0)
		{
			var agency = base.Empire.GetAgency<DepartmentOfDefense>();
			if (agency != null)
			{
				agency.UnlockUnitDesign();
			}
		}
	}

    /// <summary>
    /// Disposes the cities and, because the static fields are shared, also clears the interpreter
    /// contexts and static databases seen by every instance.
    /// </summary>
    protected override void OnRelease()
    {
		base.OnRelease();

		for (int i = 0; i < this.cities.Count; i++)
		{
			this.cities[i].Dispose();
		}
		this.cities.Clear();

		if (this.MainCity != null)
		{
			this.MainCity.Dispose();
			this.MainCity = null;
		}

		if (this.departmentOfIndustry != null)
		{
			this.departmentOfIndustry.RemoveConstructionChangeEventHandler<BoosterGeneratorDefinition>(DepartmentOfIndustry_BoosterGeneratorConstructionChange);
			this.departmentOfIndustry.RemoveConstructionChangeEventHandler<CityConstructibleActionDefinition>(DepartmentOfIndustry_CityConstructibleActionConstructionChange);
			this.departmentOfIndustry.RemoveConstructionChangeEventHandler<CityImprovementDefinition>(DepartmentOfIndustry_CityImprovementConstructionChange);
			this.departmentOfIndustry.RemoveConstructionChangeEventHandler<DistrictImprovementDefinition>(DepartmentOfIndustry_DistrictImprovementConstructionChange);
			this.departmentOfIndustry.RemoveConstructionChangeEventHandler<PointOfInterestImprovementDefinition>(DepartmentOfIndustry_PointOfInterestImprovementConstructionChange);
			this.departmentOfIndustry = null;
		}

		this.assimilatedFactions.Clear();

		if (this.VisibilityService != null)
		{
			this.VisibilityService.VisibilityRefreshed -= this.VisibilityService_VisibilityRefreshed;
			this.VisibilityService = null;
		}

		this.SimulationDescriptorDatabase = null;
		this.AnomalyTypeMappingDatabase = null;
		this.BiomeTypeMappingDatabase = null;
		this.TerrainTypeMappingDatabase = null;
		this.FactionTraitDatabase = null;
		this.FactionDatabase = null;

		this.GameService = null;
		this.GameEntityRepositoryService = null;
		this.WorldPositionningService = null;

		this.departmentOfTheTreasury = null;
		this.departmentOfForeignAffairs = null;

		if (DepartmentOfTheInterior.growthInterpreterContext != null)
		{
			DepartmentOfTheInterior.growthInterpreterContext.Clear();
			DepartmentOfTheInterior.growthInterpreterContext.SimulationObject = null;
			DepartmentOfTheInterior.growthInterpreterContext = null;
		}

		if (DepartmentOfTheInterior.assimilationInterpreterContext != null)
		{
			DepartmentOfTheInterior.assimilationInterpreterContext.Clear();
			DepartmentOfTheInterior.assimilationInterpreterContext.SimulationObject = null;
			DepartmentOfTheInterior.assimilationInterpreterContext = null;
		}

		DepartmentOfTheInterior.SimulationDescriptorDatabaseStatic = null;
		DepartmentOfTheInterior.AnomalyTypeMappingDatabaseStatic = null;
		DepartmentOfTheInterior.WorldPositionningServiceStatic = null;
		DepartmentOfTheInterior.TerrainTypeMappingDatabaseStatic = null;
		DepartmentOfTheInterior.RiverTypeMappingDatabaseStatic = null;
		DepartmentOfTheInterior.BiomeTypeMappingDatabaseStatic = null;
	}

	/// <summary>
	/// Takes a city unless another empire owns it, inserting it by GUID so the list stays sorted; a
	/// GUID already present is ignored. It links region and city both ways, parents the region's
	/// points of interest except villages and those still hidden, parents the city under the
	/// empire, respecializes population and raises CitiesCollectionChanged.
	/// </summary>
	private void AddCity(City city)
	{
		if (city.Empire != null && city.Empire != base.Empire)
		{
			return;
		}

		city.Empire = base.Empire as Empire;

		// BinarySearch returns the bitwise complement of the insertion point when the GUID is
		// absent, e.g. -3 means insert at index 2.
		int index = this.cities.BinarySearch((City match) => match.GUID.CompareTo(city.GUID));
		if (index >= 0)
		{
			return;
		}

		this.cities.Insert(~index, city);

		Region region = this.WorldPositionningService.GetRegion(city.WorldPosition);
		region.City = city;
		city.Region = region;

		for(int i = 0; i < region.PointOfInterests.Length; i++)
		{
			string propertyValue;
			if (region.PointOfInterests[i].PointOfInterestDefinition.TryGetValue("Type", out propertyValue))
			{
				if (propertyValue == "Village")
				{
					continue;
				}
			}

			if (region.PointOfInterests[i].PointOfInterestDefinition.TryGetValue("VisibilityTechnology", out propertyValue))
			{
				if (region.PointOfInterests[i].PointOfInterestImprovement == null && departmentOfScience.GetTechnologyState(propertyValue) != DepartmentOfScience.ConstructibleElement.State.Researched)
				{
					continue;
				}
			}

			city.AddChild(region.PointOfInterests[i]);
			region.PointOfInterests[i].Empire = Empire as Empire;
		}

		this.Empire.AddChild(city);
		VerifyOverallPopulation(city);
		this.Empire.Refresh();
		this.OnCitiesCollectionChanged(city, CollectionChangeAction.Add);
	}

	/// <summary>
	/// Builds the free point of interest improvement present at the specified district position.
	/// </summary>
	private void BuildFreePointOfInterestImprovement(City city, WorldPosition districtPosition)
	{
		// Stops at the first point of interest lying on the district's position.
		Region region = city.Region;
		if (region != null && region.PointOfInterests != null)
		{
			for (int i = 0; i < region.PointOfInterests.Length; i++)
			{
				PointOfInterest pointOfInterest = region.PointOfInterests[i];
				if (pointOfInterest.WorldPosition != districtPosition)
				{
					continue;
				}

				this.BuildFreePointOfInterestImprovement(city, pointOfInterest);
				break;
			}
		}
	}

	/// <summary>
	/// Builds the free point of interest improvement for the specified point of interest.
	/// </summary>
	private void BuildFreePointOfInterestImprovement(City city, PointOfInterest pointOfInterest)
	{
		// An existing improvement is kept; upgrades of one go through GetBestImprovementDefinition
		// elsewhere.
		if (pointOfInterest.PointOfInterestImprovement != null)
		{
			return;
		}

		// Takes the first available definition for the point's template whose prerequisites pass,
		// then climbs its upgrade chain; if none passes, nothing is built.
		ConstructibleElement[] availableConstructibleElements = this.departmentOfIndustry.ConstructibleElementDatabase.GetAvailableConstructibleElements();
		PointOfInterestImprovementDefinition bestPointOfInterestImprovementDefinition = null;
		var failureTags = new List<StaticString>();
		for (int i = 0; i < availableConstructibleElements.Length; i++)
		{
			PointOfInterestImprovementDefinition pointOfInterestImprovementDefinition = availableConstructibleElements[i] as PointOfInterestImprovementDefinition;
			if (pointOfInterestImprovementDefinition != null && pointOfInterestImprovementDefinition.PointOfInterestTemplateName == pointOfInterest.PointOfInterestDefinition.PointOfInterestTemplateName)
			{
				failureTags.Clear();
				DepartmentOfTheTreasury.CheckConstructiblePrerequisites(
					city,
					pointOfInterestImprovementDefinition,
					ref failureTags,
					new string[] {
						ConstructionFlags.Prerequisite
					});

				if (!failureTags.Contains(ConstructionFlags.Discard))
				{
					bestPointOfInterestImprovementDefinition = this.GetBestImprovementDefinition(city, pointOfInterest, pointOfInterestImprovementDefinition, failureTags);
					break;
				}
			}
		}

		// Finally build the best improvement found.
		if (bestPointOfInterestImprovementDefinition != null)
		{
			BuildPointOfInterestImprovement(city, pointOfInterest, bestPointOfInterestImprovementDefinition);
		}
	}

	/// <summary>
	/// Population is read before swapping the improvement so ForceGrowthToCurrentPopulation can
	/// carry growth progress across any change the improvement causes. If the point's visibility
	/// technology is not researched, the improvement is what makes it visible, so it is parented to
	/// the city and its DistrictBonus goes on the district at its position.
	/// </summary>
	private void BuildPointOfInterestImprovement(City city, PointOfInterest pointOfInterest, ConstructibleElement constructibleElement)
	{
		float population = city.GetPropertyValue(SimulationProperties.Population);

		pointOfInterest.SwapPointOfInterestImprovement(constructibleElement);
		city.Refresh(true);

		ForceGrowthToCurrentPopulation(city, population);
		city.Refresh(false);

		string technologyName;
		if (pointOfInterest.PointOfInterestDefinition.TryGetValue("VisibilityTechnology", out technologyName))
		{
			if (departmentOfScience.GetTechnologyState(technologyName) != DepartmentOfScience.ConstructibleElement.State.Researched)
			{
				if (!city.SimulationObject.Children.Contains(pointOfInterest))
				{
					city.AddChild(pointOfInterest);
					pointOfInterest.Empire = Empire as Empire;

					// Also apply the additional district descriptors
					SimulationDescriptor simulationDescriptor;
					for (int i = 0; i < city.Districts.Count; i++)
					{
						if (city.Districts[i].WorldPosition == pointOfInterest.WorldPosition)
						{
							if (pointOfInterest.PointOfInterestDefinition.TryGetValue("DistrictBonus", out technologyName))
							{
								if (SimulationDescriptorDatabaseStatic.TryGetValue(technologyName, out simulationDescriptor))
								{
									city.Districts[i].AddDescriptor(simulationDescriptor, false);
								}
							}

							break;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Creates a City with a centre district at the position; the first city this instance creates
	/// becomes MainCity. Separations of the centre are computed now and updated from each neighbour
	/// as it is added later, since UpdateDistrictSeparations sets both sides of a shared edge.
	/// </summary>
	private City CreateCity(GameEntityGUID guid, WorldPosition worldPosition, GameEntityGUID districtGuid, StaticString terrainTypeName, StaticString biomeTypeName, StaticString anomalyTypeName, StaticString riverTypeName)
	{
		City city = new City(guid) { WorldPosition = worldPosition, Empire = base.Empire as Empire };
		SimulationDescriptor simulationDescriptor = null;
		if (SimulationDescriptorDatabase.TryGetValue("ClassCity", out simulationDescriptor))
		{
			city.AddDescriptor(simulationDescriptor, false);
		}

		District district = this.CreateDistrict(districtGuid, worldPosition, DistrictType.Center, terrainTypeName, biomeTypeName, anomalyTypeName, riverTypeName);
		city.AddDistrict(district);
		this.UpdateDistrictSeparations(city, district);

		if (this.MainCity == null)
		{
			this.MainCity = city;
		}

		city.Refresh(true);

		return city;
	}

	/// <summary>
	/// Builds a district with the given tile names, applying descriptors, point-of-interest bonuses
	/// and Type; it is neither added to a city nor registered here.
	/// </summary>
	private District CreateDistrict(GameEntityGUID guid, WorldPosition worldPosition, DistrictType districtType, StaticString terrainTypeName, StaticString biomeTypeName, StaticString anomalyTypeName, StaticString riverTypeName)
	{
		District district = new District(guid) { WorldPosition = worldPosition };
		DepartmentOfTheInterior.ApplyDistrictDescriptors(district, districtType, terrainTypeName, biomeTypeName, anomalyTypeName, riverTypeName);
		DepartmentOfTheInterior.ApplyPointOfInterestDescriptors(base.Empire, district, district.WorldPosition);
		district.Type = districtType;
		return district;
	}

	/// <summary>
	/// Removes the faction by name, unparents its minor empires from city regions with pacified
	/// villages, decrements each trait count and, for traits reaching zero, removes their
	/// descriptors and the count entry, then raises the Remove event. Traits that were never
	/// counted are skipped.
	/// </summary>
	private void DeassimilateFaction(Faction faction)
	{
		if (this.assimilatedFactions.Exists((Faction match) => match.Name == faction.Name))
		{
			this.assimilatedFactions.RemoveAll((Faction match) => match.Name == faction.Name);

			for (int index = 0; index < cities.Count; index++)
			{
				if (cities[index].Region.MinorEmpire != null && cities[index].Region.MinorEmpire.Faction.Name == faction.Name)
				{
					var barbarianCouncil = cities[index].Region.MinorEmpire.GetAgency<BarbarianCouncil>();
					if (barbarianCouncil.HasAtLeastOneVillagePacified)
					{
						this.Empire.RemoveChild(cities[index].Region.MinorEmpire);
					}
				}
			}

			var minorFaction = faction as MinorFaction;

			FactionTrait[] traits = FactionTrait.EnumerableTraits(minorFaction.AssimilationTraits).ToArray();
			if (traits != null)
			{
				for (int index = 0; index < traits.Length; index++)
				{
					FactionTrait trait = traits[index];

					if (trait == null || !factionTraitReferenceCount.ContainsKey(trait))
					{
						continue;
					}

					factionTraitReferenceCount[trait]--;
					if (factionTraitReferenceCount[trait] > 0)
					{
						continue;
					}

					if (trait.SimulationDescriptorReferences != null)
					{
						for (int referenceIndex = 0; referenceIndex < trait.SimulationDescriptorReferences.Length; referenceIndex++)
						{
							SimulationDescriptor simulationDescriptor;
							if (this.SimulationDescriptorDatabase.TryGetValue((StaticString)trait.SimulationDescriptorReferences[referenceIndex], out simulationDescriptor))
							{
								base.Empire.RemoveDescriptor(simulationDescriptor);
							}
						}
					}

					factionTraitReferenceCount.Remove(trait);
				}
			}

			this.OnAssimilatedFactionsCollectionChanged(faction, CollectionChangeAction.Remove);
		}
	}

	/// <summary>
	/// Only completion is handled: the improvement entity takes the construction's GUID and joins
	/// the city that was the construction's context.
	/// </summary>
	private void DepartmentOfIndustry_CityImprovementConstructionChange(object sender, ConstructionChangeEventArgs e)
	{
		City city = e.Context as City;
		switch (e.Action)
		{
			case ConstructionChangeEventAction.Completed:
				Construction construction = e.Construction;
				CityImprovement cityImprovement = this.CreateCityImprovement(construction.ConstructibleElement, construction.GUID);
				city.AddCityImprovement(cityImprovement);

				city.Refresh(false);

				break;
		}
	}

	/// <summary>
	/// On completion, posts an order that buys and activates the generated booster; it is posted
	/// only on the server side and while an active player controller exists.
	/// </summary>
	private void DepartmentOfIndustry_BoosterGeneratorConstructionChange(object sender, ConstructionChangeEventArgs e)
	{
		City city = e.Context as City;
		switch (e.Action)
		{
			case ConstructionChangeEventAction.Completed:
				var playerController = (this.Empire as global::Empire).PlayerControllers.Server;
				if (playerController != null)
				{
					var gameService = Services.GetService<IGameService>();
					if (gameService != null && gameService.Game != null)
					{
						var playerControllerRepository = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
						if (playerControllerRepository != null && playerControllerRepository.ActivePlayerController != null)
						{
							var boosterGeneratorDefinition = e.Construction.ConstructibleElement as BoosterGeneratorDefinition;
							var orderBuyoutAndActivateBooster = new OrderBuyoutAndActivateBooster(base.Empire.Index, boosterGeneratorDefinition.BoosterDefinitionName, 0UL);
							playerController.PostOrder(orderBuyoutAndActivateBooster);
						}
					}
				}
				break;
		}
	}

	/// <summary>
	/// A completed Raze action tags the city as razed and schedules its destruction for the next
	/// turn, which GameServerState_Turn_Begin_DestroyRazedCities carries out.
	/// </summary>
	private void DepartmentOfIndustry_CityConstructibleActionConstructionChange(object sender, ConstructionChangeEventArgs e)
	{
		City city = e.Context as City;
		var cityConstructibleActionDefinition = e.Construction.ConstructibleElement as CityConstructibleActionDefinition;
		if (cityConstructibleActionDefinition != null)
		{
			switch (e.Action)
			{
				case ConstructionChangeEventAction.Completed:
					switch((string)cityConstructibleActionDefinition.Action)
					{
						case "Raze":
							SimulationDescriptor simulationDescriptor;
							if (this.SimulationDescriptorDatabase.TryGetValue(City.TagCityStatusRazed, out simulationDescriptor))
							{
								city.AddDescriptor(simulationDescriptor, true);
								// Razing proceeds at the start of a turn whose number has reached
								// TurnWhenToProceedWithRazing.
								city.TurnWhenToProceedWithRazing = (this.GameService.Game as global::Game).Turn + 1;
							}
							break;
					}
					break;
			}
		}
	}

	/// <summary>
	/// A completed district improvement is not applied at once: an order is queued in
	/// pendingExtensions for the turn-ended pass, and the construction entity is unregistered.
	/// </summary>
	private void DepartmentOfIndustry_DistrictImprovementConstructionChange(object sender, ConstructionChangeEventArgs e)
	{
		var city = e.Context as City;
		switch (e.Action)
		{
			case ConstructionChangeEventAction.Completed:
				var order = new OrderCreateDistrictImprovement(base.Empire.Index, city, e.Construction.ConstructibleElement, e.Construction.WorldPosition);
				this.pendingExtensions.Add(order);

				// Unregister the construction.
				this.GameEntityRepositoryService.Unregister(e.Construction);
				break;
		}
	}

	/// <summary>
	/// Builds the best upgrade reachable from the completed definition on the point at the
	/// construction's position, then unregisters the construction.
	/// </summary>
	private void DepartmentOfIndustry_PointOfInterestImprovementConstructionChange(object sender, ConstructionChangeEventArgs e)
	{
		var city = e.Context as City;
		switch (e.Action)
		{
			case ConstructionChangeEventAction.Completed:
				PointOfInterest pointOfInterest = System.Linq.Enumerable.FirstOrDefault(city.Region.PointOfInterests, match => match.WorldPosition == e.Construction.WorldPosition);
				var failureTags = new List<StaticString>();
				PointOfInterestImprovementDefinition bestPointOfInterestImprovementDefinition = this.GetBestImprovementDefinition(city, pointOfInterest, e.Construction.ConstructibleElement as PointOfInterestImprovementDefinition, failureTags);
				if (bestPointOfInterestImprovementDefinition != null)
				{
					this.BuildPointOfInterestImprovement(city, pointOfInterest, bestPointOfInterestImprovementDefinition);
				}

				this.GameEntityRepositoryService.Unregister(e.Construction);
				break;
		}
	}

	/// <summary>
	/// Reacts to a newly researched technology. It first collects the point-of-interest templates
	/// whose improvements the technology unlocks. Then, in each city region, points revealed by the
	/// technology are parented with their bonuses applied to the matching district, and points
	/// whose improvement was unlocked get a free one on a non-exploitation district or an upgrade
	/// of the current one. Finally strategic and luxury resources of templates the technology
	/// reveals are announced.
	/// </summary>
	private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElementEventArgs e)
	{
		List<StaticString> improvementPointOfInterestToCheck = new List<StaticString>();
		if (e.ConstructibleElement is DepartmentOfScience.ConstructibleElement)
		{
			List<ConstructibleElement> unlockByTechnology = ((e.ConstructibleElement as DepartmentOfScience.ConstructibleElement).GetUnlocksByTechnology());
			if (unlockByTechnology != null)
			{
				for (int index = 0; index < unlockByTechnology.Count; index++)
				{
					PointOfInterestImprovementDefinition pointOfIntestImprovement = unlockByTechnology[index] as PointOfInterestImprovementDefinition;
					if (pointOfIntestImprovement != null)
					{
						improvementPointOfInterestToCheck.Add(pointOfIntestImprovement.PointOfInterestTemplateName);
					}
				}
			}
		}

		string technologyName;
		PointOfInterest pointOfInterest;
		List<StaticString> failureFlags = new List<StaticString>();
		for (int index = 0; index < cities.Count; index++)
		{
			var city = cities[index];
			for (int i = 0; i < city.Region.PointOfInterests.Length; i++)
			{
				pointOfInterest = city.Region.PointOfInterests[i];
				if (pointOfInterest.PointOfInterestDefinition.TryGetValue("VisibilityTechnology", out technologyName))
				{
					// Points revealed by this technology are parented once and then receive their
					// bonuses on the district at their position.
					if ((StaticString)technologyName == e.ConstructibleElement.Name)
					{
						if (!city.SimulationObject.Children.Contains(pointOfInterest))
						{
							city.AddChild(pointOfInterest);
							pointOfInterest.Empire = Empire as Empire;

							for(int j = 0; j < city.Districts.Count; j++)
							{
								if (city.Districts[j].WorldPosition == pointOfInterest.WorldPosition)
								{
									ApplyPointOfInterestDescriptors(Empire, city.Districts[j], pointOfInterest);
								}
							}
						}
					}
				}
				// Independently of visibility, points whose template gained an improvement are
				// built on or upgraded.
				if (improvementPointOfInterestToCheck.Contains(pointOfInterest.PointOfInterestDefinition.PointOfInterestTemplateName))
				{
					if (pointOfInterest.PointOfInterestImprovement == null)
					{
						for (int j = 0; j < city.Districts.Count; j++)
						{
							// A free improvement is built only where a district other than an
							// exploitation tile stands on the point.
							if (pointOfInterest.WorldPosition == city.Districts[j].WorldPosition && city.Districts[j].Type != DistrictType.Exploitation)
							{
								BuildFreePointOfInterestImprovement(city, pointOfInterest);
							}
						}
					}
					else
					{
						PointOfInterestImprovementDefinition bestImprovementDefinition = this.GetBestImprovementDefinition(
							city,
							pointOfInterest,
							pointOfInterest.PointOfInterestImprovement as PointOfInterestImprovementDefinition,
							failureFlags);
						if (bestImprovementDefinition != null)
						{
							this.BuildPointOfInterestImprovement(city, pointOfInterest, bestImprovementDefinition);
						}
					}
				}
			}
		}

		// The deposits that the technology reveals: their resources are discovered (the notification lists the deposits of
		// the empire's regions that it explored).
		string resourceName;
		ResourceDefinition resourceDefinition;
		// Scans every template in the database, not only those in the empire's regions.
		foreach (PointOfInterestTemplate pointOfInterestTemplate in Databases.GetDatabase<PointOfInterestTemplate>(false).GetValues())
		{
			if (pointOfInterestTemplate.Properties.TryGetValue("VisibilityTechnology", out technologyName) && (StaticString)technologyName == e.ConstructibleElement.Name && pointOfInterestTemplate.Properties.TryGetValue("ResourceName", out resourceName) && Databases.GetDatabase<ResourceDefinition>(false).TryGetValue(resourceName, out resourceDefinition))
			{
				if (resourceDefinition.ResourceType == ResourceDefinition.Type.Strategic)
				{
					this.EventService.Notify(new EventResourceTypeStrategicDiscovered(base.Empire as global::Empire, resourceDefinition));
				}
				else if (resourceDefinition.ResourceType == ResourceDefinition.Type.Luxury)
				{
					this.EventService.Notify(new EventResourceTypeLuxuryDiscovered(base.Empire as global::Empire, resourceDefinition));
				}
			}
		}
	}

	/// <summary>
	/// Converts an exploitation district into an extension, then recomputes its separations and
	/// propagates district levels from it.
	/// </summary>
	private void ExtendCityAt(City city, District newExtension)
	{
		ApplyDistrictType(newExtension, DistrictType.Extension);
		city.ExtensionCount++;
		this.UpdateDistrictSeparations(city, newExtension);
		this.UpdateDistrictLevel(city, newExtension);
	}

	/// <summary>
	/// Turn-end pass: grows or shrinks each city with population notifications enabled.
	/// </summary>
	private IEnumerator GameClient_Turn_End_ComputeCityPopulation(string context, string name)
	{
		for (int index = 0; index < this.cities.Count; index++)
		{
			this.ComputeCityPopulation(this.cities[index], true);
		}

		yield break;
	}

	/// <summary>
	/// Turn-end pass: applies siege damage or defense recovery to each city.
	/// </summary>
	private IEnumerator GameClient_Turn_End_ComputeCityDefensePoint(string context, string name)
	{
		for (int index = 0; index < this.cities.Count; index++)
		{
			this.UpdateSiegeAtEndTurn(this.cities[index]);
		}
		yield break;
	}

	/// <summary>
	/// Counts the buyout cooldown down by 1 per turn end until it is no longer positive, e.g. 3
	/// becomes 2, 1, then 0.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_PopulationBuyoutCooldown(string context, string name)
	{
		float previousCooldown = Empire.GetPropertyValue(SimulationProperties.PopulationBuyoutCooldown);
		if(previousCooldown > 0f)
		{
			previousCooldown -= 1;
			Empire.SetPropertyBaseValue(SimulationProperties.PopulationBuyoutCooldown, previousCooldown);
		}

		yield break;
	}

	/// <summary>
	/// Each garrisoned unit gains its per-turn experience scaled by its modifier, e.g. 10 times 1.5
	/// gives 15.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_UnitExperiencePerTurnGain(string context, string name)
	{
		for (int index = 0; index < this.cities.Count; index++)
		{
			foreach(var unit in this.cities[index].Units)
			{
				var experience = unit.GetPropertyValue(SimulationProperties.UnitExperienceGainPerTurn);
				experience *= unit.GetPropertyValue(SimulationProperties.UnitExperienceGainModifier);

				unit.GainXp(experience);
			}
		}

		yield break;
	}

	/// <summary>
	/// Garrison regeneration uses the city's modifier and its count of rebuilt pacified villages,
	/// floored to an integer.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_UnitHealthPerTurnGain(string context, string name)
	{
		for (int index = 0; index < this.cities.Count; index++)
		{
			var regenModifier = this.cities[index].GetPropertyValue(SimulationProperties.InGarrisonRegenModifier);
			var pacifiedVillageCount = Mathf.FloorToInt(this.cities[index].GetPropertyValue(SimulationProperties.NumberOfRebuildPacifiedVillage));
			foreach (var unit in this.cities[index].Units)
			{
				DepartmentOfDefense.RegenUnit(unit, regenModifier, pacifiedVillageCount);
			}
		}

		yield break;
	}

	/// <summary>
	/// Server pass at turn begin: for each razed city whose scheduled turn has come, its standard
	/// units leave in armies of at most ArmyUnitSlot units placed on valid ground spawn tiles
	/// around the city, then a destroy order is posted. It iterates a copy of the city list.
	/// </summary>
	private IEnumerator GameServerState_Turn_Begin_DestroyRazedCities(string context, string name)
	{
		var cities = Cities.ToArray();
		for (int index = 0; index < cities.Length; index++)
		{
			if (cities[index].SimulationObject.Tags.Contains(City.TagCityStatusRazed))
			{
				if(cities[index].TurnWhenToProceedWithRazing > (this.GameService.Game as global::Game).Turn)
				{
					continue;
				}

				if (cities[index].StandardUnits.Count > 0)
				{
					GameEntityGUID[] guids = cities[index].StandardUnits.Select(unit => unit.GUID).ToArray();

					// With no army slot the city is skipped this turn instead of being destroyed.
					int maximumNumberOfUnitsPerArmy = (int)Empire.GetPropertyValue(SimulationProperties.ArmyUnitSlot);
					if(maximumNumberOfUnitsPerArmy <= 0)
					{
						continue;
					}

					var worldArea = new WorldArea(new WorldPosition[] { cities[index].WorldPosition });
					int offset = 0;
					// The search area starts as the city tile and may grow twice; if it runs out,
					// the remaining units stay and the city is destroyed anyway, which disposes
					// them. E.g. 7 units with 3 slots leave as armies of 3, 3 and 1.
					int maximumNumberOfGrowths = 2;
					for (int startIndex = 0; startIndex < guids.Length;)
					{
						var numberOfUnitsToTransfer = guids.Length - startIndex;
						if (numberOfUnitsToTransfer > maximumNumberOfUnitsPerArmy)
						{
							numberOfUnitsToTransfer = maximumNumberOfUnitsPerArmy;
						}

						WorldPosition worldPosition = WorldPosition.Invalid;

						// offset walks the area's positions in order and persists across batches,
						// so each batch takes a later tile.
						do
						{
							if (offset >= worldArea.WorldPositions.Count)
							{
								// The post-decrement lets the area grow at most twice before the
								// search gives up.
								if (maximumNumberOfGrowths-- > 0)
								{
									worldArea = worldArea.Grow(this.WorldPositionningService.World.WorldParameters);
								}

								if (offset >= worldArea.WorldPositions.Count)
								{
									worldPosition = WorldPosition.Invalid;
									break;
								}
							}

							worldPosition = worldArea.WorldPositions[offset++];
						} while (!DepartmentOfDefense.CheckWhetherTargetPositionIsValidForUseAsArmySpawnLocation(worldPosition, PathfindingMovementCapacity.Ground));

						if (worldPosition.IsValid)
						{
							var selection = new GameEntityGUID[numberOfUnitsToTransfer];
							Array.Copy(guids, startIndex, selection, 0, numberOfUnitsToTransfer);
							var orderTransferGarrisonToNewArmy = new OrderTransferGarrisonToNewArmy(this.Empire.Index, cities[index].GUID, selection, worldPosition, StaticString.Empty, false);
							(this.Empire as global::Empire).PlayerControllers.Server.PostOrder(orderTransferGarrisonToNewArmy);
							startIndex += numberOfUnitsToTransfer;
						}
						else
						{
							break;
						}
					}
				}

				var order = new OrderDestroyCity(this.Empire.Index, cities[index].GUID);
				(this.Empire as global::Empire).PlayerControllers.Server.PostOrder(order);
				// Yields after each destroy order before looking at the next city.
				yield return null;
			}
		}
	}

	/// <summary>
	/// Posts each queued district extension through the server controller and empties the queue.
	/// </summary>
	private IEnumerator GameServerState_Turn_Ended_ExecutePendingExtension(string context, string name)
	{
		global::Empire empire = this.Empire as global::Empire;
		for (int index = 0; index < this.pendingExtensions.Count; index++)
		{
			empire.PlayerControllers.Server.PostOrder(this.pendingExtensions[index]);
		}

		this.pendingExtensions.Clear();

		yield break;
	}

	private float GetGrowthLimit(float population)
	{
		return DepartmentOfTheInterior.ComputeGrowthLimit(population);
	}

	/// <summary>
	/// Moves one specialist (modifier +1 or -1) within the shared specialty list. First pass:
	/// specialties with a nonzero PerPopulationValue come first, by current count descending, then
	/// by priority; the first with a nonzero count that stays within efficencyLimit takes the step.
	/// E.g. food 3 and industry 2 with limit 3: +1 skips food (4) and goes to industry. If none
	/// fits, the list is resorted by count ascending and the first entry takes the step.
	/// </summary>
	private void MovePopulation(int modifier, float efficencyLimit)
	{
		// sort by net balance
		this.specializedPopulations.Sort((left, right) =>
		{
			// a case with negative value or unsettabled is irrelevant
			if (left.PerPopulationValue == 0)
			{
				// left is irrelevant
				return (right.PerPopulationValue == 0) ? 0 : 1;
			}

			if (right.PerPopulationValue == 0)
			{
				// right is irrelevant
				return -1;
			}

			int cmp = -1 * left.Value.CompareTo(right.Value);
			if (cmp == 0)
			{
				return left.Priority.CompareTo(right.Priority); // bad priority have bad comparison result
			}

			return cmp;
		});

		for (int index = 0; index < this.specializedPopulations.Count; index++)
		{
			// Specialties holding zero are skipped here, so an empty specialty only receives
			// population through the fallback.
			if ((this.specializedPopulations[index].Value != 0) && (this.specializedPopulations[index].Value + modifier <= efficencyLimit))
			{
				this.specializedPopulations[index].Value += modifier;
				return;
			}
		}

		// if everybody is above the ideal efficency level, use the default was to pick one case !
		this.specializedPopulations.Sort(
			(left, right) =>
			{
				// a case with negative value or unsettabled is irrelevant
				if (left.PerPopulationValue == 0)
				{
					// left is irrelevant
					return (right.PerPopulationValue == 0) ? 0 : 1;
				}

				if (right.PerPopulationValue == 0)
				{
					// right is irrelevant
					return -1;
				}

				var compare = left.Value.CompareTo(right.Value);
				if (compare == 0)
				{
					return left.Priority.CompareTo(right.Priority); // bad priority have bad comparison result
				}

				return compare;
			});
		// Fallback: the smallest relevant count takes the step, so when every filled specialty is
		// at the limit, growth goes to the least filled one.
		this.specializedPopulations[0].Value += modifier;
	}

	/// <summary>
	/// Raises CitiesCollectionChanged, then, for an empire tagged FactionTraitMadFairiesTheSharing,
	/// rebuilds this empire's bit in each region's EmpireBitsForNeighbourhood: set on regions
	/// holding one of its cities and on regions bordering them.
	/// </summary>
	private void OnCitiesCollectionChanged(City city, CollectionChangeAction action)
	{
		if (CitiesCollectionChanged != null)
		{
			CitiesCollectionChanged(this, new CollectionChangeEventArgs(action, city));
		}

		if (this.Empire.SimulationObject.Tags.Contains("FactionTraitMadFairiesTheSharing") && WorldPositionningService != null && WorldPositionningService.World != null && WorldPositionningService.World.Regions != null)
		{
			var regionIncludingACity = new List<Region>();
			for (int i = 0; i < WorldPositionningService.World.Regions.Length; i++)
			{
				var region = WorldPositionningService.World.Regions[i];
				region.EmpireBitsForNeighbourhood &= ~this.Empire.Bits; // unset the empire bit to recent changes.
				if (region.City != null && region.City.Empire == this.Empire)
				{
					region.EmpireBitsForNeighbourhood |= this.Empire.Bits;
					regionIncludingACity.Add(region);
				}
			}

			int numberOfRegionIncludingACity = regionIncludingACity.Count;
			// The bound is the count before neighbours are appended, so only one ring of bordering
			// regions is marked; the appended regions also stop a neighbour from being marked
			// twice.
			for (int index = 0; index < numberOfRegionIncludingACity; index++)
			{
				var region = regionIncludingACity[index];
				if (region.Borders != null)
				{
					for (int j = 0; j < region.Borders.Length; j++)
					{
						int regionIndex = region.Borders[j].NeighbourRegionIndex;
						if (regionIncludingACity.Exists((match) => match.Index == regionIndex))
						{
							continue;
						}

						var neighbourRegion = WorldPositionningService.World.Regions[regionIndex];
						neighbourRegion.EmpireBitsForNeighbourhood |= this.Empire.Bits;
						regionIncludingACity.Add(WorldPositionningService.World.Regions[regionIndex]);
					}
				}
			} 
		}
	}

	/// <summary>
	/// Reverses AddCity for a city of this empire found by GUID: clears its hero, removes it from
	/// the list and the empire, raises the Remove event, releases non-village points of interest
	/// (clearing their owner only if it is this empire) and unlinks region, city and owner.
	/// Afterwards city.Region is null, so callers read the region's minor empire first.
	/// </summary>
	private void RemoveCity(City city)
	{
		if (city.Empire != null && city.Empire != base.Empire)
		{
			return;
		}

		int index = this.cities.BinarySearch((City match) => match.GUID.CompareTo(city.GUID));
		if (index < 0)
		{
			return;
		}

		if (city.Hero != null)
		{
			city.SetHero(null);
		}

		this.cities.RemoveAt(index);
		this.Empire.RemoveChild(city);
		this.Empire.Refresh(true);

		this.OnCitiesCollectionChanged(city, CollectionChangeAction.Remove);

		Region region = this.WorldPositionningService.GetRegion(city.WorldPosition);
		for (int i = 0; i < region.PointOfInterests.Length; i++)
		{
			string propertyValue;
			if (region.PointOfInterests[i].PointOfInterestDefinition.TryGetValue("Type", out propertyValue))
			{
				if (propertyValue == "Village")
				{
					continue;
				}
			}

			city.RemoveChild(region.PointOfInterests[i]);
			if (region.PointOfInterests[i].Empire == base.Empire)
			{
				region.PointOfInterests[i].Empire = null;
			}
		}

		region.City = null;
		city.Region = null;
		city.Empire = null;
	}

	/// <summary>
	/// Breadth-first level update from a changed district. A district's level is the first N for
	/// which fewer than four non-exploitation neighbours are at level N or above: four neighbours
	/// at level 0 give counters [4] and level 1, three give level 0. When a level changes its
	/// descriptor is added and its neighbours are queued, so the change spreads until levels
	/// settle.
	/// </summary>
	private void UpdateDistrictLevel(City city, District lastChangedDistrict)
	{
		Queue<District> districts = new Queue<District>(8);
		districts.Enqueue(lastChangedDistrict);

		// Setting -1 makes the stored level differ from any computed value, so the changed
		// district is always re-evaluated and its neighbours queued.
		lastChangedDistrict.SetLevel(-1, true);

		int maximumNumberOfNeighbourTiles = DepartmentOfTheInterior.MaximumNumberOfNeighbourTiles;
		var neighbourDistricts = new List<District>(7);
		var counters = new List<int>();
		while (districts.Count > 0)
		{
			var district = districts.Dequeue();
			if (district == null || district.Type == DistrictType.Exploitation)
			{
				continue;
			}

			int numberOfNeighbourSameLevel = 0;

			counters.Clear();
			for (int index = 0; index < maximumNumberOfNeighbourTiles; index++)
			{
				WorldPosition position = WorldPositionningService.GetNeighbourTile(district.WorldPosition, (WorldOrientation)index, 1);
				District value = city.Districts.FirstOrDefault(d => d.WorldPosition == position);
				if (value == null || value.Type == DistrictType.Exploitation)
				{
					continue;
				}

				neighbourDistricts.Add(value);

				// counters[i] counts neighbours at level i or above, so a level 2 neighbour adds
				// one to counters 0, 1 and 2.
				while (counters.Count < value.Level + 1)
				{
					counters.Add(0);
				}

				for (int i = 0; i < value.Level + 1; i++)
				{
					counters[i]++;
				}

				numberOfNeighbourSameLevel++;
			}

			int level = 0;
			for (; level < counters.Count; level++)
			{
				if (counters[level] < DepartmentOfTheInterior.MinimumNumberOfExtensionNeighbourForLevelUp)
				{
					break;
				}
			}

			if (district.Level != level)
			{
				SimulationDescriptor simulationDescriptor = null;
				StaticString simulationDescriptorName = (StaticString)("DistrictLevel" + level);
				// The DistrictLevel<N> descriptor is added only when its tag is missing.
				if (!district.SimulationObject.Tags.Contains(simulationDescriptorName) && this.SimulationDescriptorDatabase.TryGetValue(simulationDescriptorName, out simulationDescriptor))
				{
					district.AddDescriptor(simulationDescriptor, true);
				}

				district.SetLevel(level, false);
				for (int index = 0; index < neighbourDistricts.Count; index++)
				{
					if (!districts.Contains(neighbourDistricts[index]))
					{
						districts.Enqueue(neighbourDistricts[index]);
					}
				}
			}

			neighbourDistricts.Clear();
		}
	}

	/// <summary>
	/// Sets the wall type on each of a district's six sides and, when a neighbour district exists,
	/// on the facing side of that neighbour at (index + 3) % 6, so side 1 faces side 4. With no
	/// neighbour, a non-exploitation edge gets a battlement, while an exploitation edge gets none
	/// on a non-constructible tile, a fence normally, and OutsideSiege during a siege. Between
	/// districts: battlements where an extension meets exploitation, fences between constructible
	/// and non-constructible exploitation tiles, none otherwise.
	/// </summary>
	private void UpdateDistrictSeparations(City city, District district)
	{
		int count = DepartmentOfTheInterior.MaximumNumberOfNeighbourTiles;
		for (int index = 0; index < count; index++)
		{
			WorldPosition position = this.WorldPositionningService.GetNeighbourTile(district.WorldPosition, (WorldOrientation)index, 1);
			District value = city.Districts.FirstOrDefault(other => other.WorldPosition == position);
			if (value == null)
			{
				if (district.Type != DistrictType.Exploitation)
				{
					district.DistrictSeparations[index] = DistrictSeparationType.Battlement;
				}
				else if (this.WorldPositionningService != null && !this.WorldPositionningService.IsConstructible(district.WorldPosition, WorldPositionning.PreventsDistrictTypeExtensionConstruction, 0))
				{
					district.DistrictSeparations[index] = DistrictSeparationType.None;
				}
				else if (city.BesiegingEmpire == null)
				{
					district.DistrictSeparations[index] = DistrictSeparationType.Fence;
				}
				else
				{
					district.DistrictSeparations[index] = DistrictSeparationType.OutsideSiege;
				}
			}
			else
			{
				int hiOrientation = (index + count / 2) % count;
				if (value.Type == DistrictType.Exploitation)
				{
					if (district.Type != DistrictType.Exploitation)
					{
						district.DistrictSeparations[index] = DistrictSeparationType.Battlement;
						value.DistrictSeparations[hiOrientation] = DistrictSeparationType.Battlement;
					}
					else
					{
						bool isBetweenConstructibleAndNonConstructible = false;
						if (WorldPositionningService != null)
						{
							bool districtIsConstructible = WorldPositionningService.IsConstructible(district.WorldPosition, WorldPositionning.PreventsDistrictTypeExtensionConstruction, 0);
							bool valueIsConstructible = WorldPositionningService.IsConstructible(value.WorldPosition, WorldPositionning.PreventsDistrictTypeExtensionConstruction, 0);

							isBetweenConstructibleAndNonConstructible = (districtIsConstructible && !valueIsConstructible) || (!districtIsConstructible && valueIsConstructible);
						}

						if (isBetweenConstructibleAndNonConstructible)
						{
							district.DistrictSeparations[index] = DistrictSeparationType.Fence;
							value.DistrictSeparations[hiOrientation] = DistrictSeparationType.Fence;
						}
						else
						{
							district.DistrictSeparations[index] = DistrictSeparationType.None;
							value.DistrictSeparations[hiOrientation] = DistrictSeparationType.None;
						}
					}
				}
				else
				{
					if (district.Type == DistrictType.Exploitation)
					{
						district.DistrictSeparations[index] = DistrictSeparationType.Battlement;
						value.DistrictSeparations[hiOrientation] = DistrictSeparationType.Battlement;
					}
					else
					{
						district.DistrictSeparations[index] = DistrictSeparationType.None;
						value.DistrictSeparations[hiOrientation] = DistrictSeparationType.None;
					}
				}
			}
		}
	}

	/// <summary>
	/// Used after a city changes owner: for each visible point, it upgrades an existing improvement
	/// when a differently named best definition exists, or builds a free one where a
	/// non-exploitation district stands on the point.
	/// </summary>
	private void UpdatePointOfInterestImprovement(City city)
	{
		PointOfInterest pointOfInterest;
		PointOfInterestImprovementDefinition bestImprovementDefinition;
		var failureFlags = new List<StaticString>();

		for(int i = 0; i < city.Region.PointOfInterests.Length; i++)
		{
			pointOfInterest = city.Region.PointOfInterests[i];

			if (!IsPointOfInterestVisible(this.Empire, pointOfInterest))
			{
				continue;
			}

			if (pointOfInterest.PointOfInterestImprovement != null)
			{
				bestImprovementDefinition = this.GetBestImprovementDefinition(
					city,
					pointOfInterest,
					pointOfInterest.PointOfInterestImprovement as PointOfInterestImprovementDefinition,
					failureFlags);
				if (bestImprovementDefinition != null && bestImprovementDefinition.Name != pointOfInterest.PointOfInterestImprovement.Name)
				{
					this.BuildPointOfInterestImprovement(city, pointOfInterest, bestImprovementDefinition);
				}
			}
			else
			{	// if there is no improvement on this pointofinterest.
				for (int index = 0; index < city.Districts.Count; index++)
				{
					if (city.Districts[index].WorldPosition == pointOfInterest.WorldPosition && city.Districts[index].Type != DistrictType.Exploitation)
					{
						this.BuildFreePointOfInterestImprovement(city, pointOfInterest.WorldPosition);
					}
				}
			}
		}
	}

	/// <summary>
	/// Respecializes a city's population. It reads each specialty's net per-population value,
	/// zeroes those that cannot be set (0 or less), sums the rest, and moves single specialists
	/// with MovePopulation until the rounded gap to the total is closed. E.g. population 5 with
	/// food 2 and industry 1 spreads 2 more. Results are written as base values, zeros included.
	/// </summary>
	private void VerifyOverallPopulation(City city)
	{
		// Compute the initial points
		city.Refresh(true);
		float population = city.GetPropertyValue(SimulationProperties.Population);

		// Search for all the specialied pop, and update net base balance
		float totalPopulation = 0f;
		for (int index = 0; index < this.specializedPopulations.Count; index++)
		{
			this.specializedPopulations[index].PerPopulationValue = city.GetPropertyValue(this.specializedPopulations[index].PerPopulationNetPropertyName);
			if (this.specializedPopulations[index].PerPopulationValue <= 0)
			{
				// the case isnt settable. reset it and go to the next one
				this.specializedPopulations[index].Value = 0;
				continue;
			}

			// else get the actual value
			this.specializedPopulations[index].Value = city.GetPropertyValue(this.specializedPopulations[index].PropertyName);
			totalPopulation += this.specializedPopulations[index].Value;
		}

		int modifier = 0;

		int populationToSpread = Mathf.RoundToInt(population - totalPopulation);
		float efficencyLimit = city.GetPropertyValue(SimulationProperties.PopulationEfficiencyLimit);

		while (populationToSpread != 0)
		{
			if (populationToSpread > 0)
			{
				modifier = +1;
			}
			else
			{
				modifier = -1;
			}

			populationToSpread -= modifier;
			this.MovePopulation(modifier, efficencyLimit);
		}

		// update the base !
		for (int index = 0; index < this.specializedPopulations.Count; index++)
		{
			city.SetPropertyBaseValue(this.specializedPopulations[index].PropertyName, this.specializedPopulations[index].Value);
		}
	}

	/// <summary>
	/// Gives or removes the defender status on the empire's armies standing on the city's
	/// non-exploitation districts.
	/// </summary>
	private void UpdateDefenderStatus(City city, Empire empire, bool remove)
	{
		var descriptor = SimulationDescriptorDatabase.GetValue(DepartmentOfTheInterior.ArmyStatusDefenderDescriptorName);
		var defense = empire.GetAgency<DepartmentOfDefense>();
		for (int index = 0; index < defense.Armies.Count; index++)
		{
			var exploitationDistrict = city.Districts.Any(match => match.Type != DistrictType.Exploitation && match.WorldPosition == defense.Armies[index].WorldPosition);
			if (!exploitationDistrict)
			{
				continue;
			}

			if (remove)
			{
				defense.Armies[index].RemoveDescriptor(descriptor);
			}
			else
			{
				defense.Armies[index].SwapDescriptor(descriptor);
			}
		}
	}

	/// <summary>
	/// Same as UpdateDefenderStatus for the besieger status, except that armies on any of the
	/// city's districts qualify.
	/// </summary>
	private void UpdateBesiegerStatus(City city, Empire empire, bool remove)
	{
		var descriptor = SimulationDescriptorDatabase.GetValue(DepartmentOfTheInterior.ArmyStatusBesiegerDescriptorName);
		var defense = empire.GetAgency<DepartmentOfDefense>();
		for (int index = 0; index < defense.Armies.Count; index++)
		{
			var exploitationDistrict = city.Districts.Any(match => match.WorldPosition == defense.Armies[index].WorldPosition);
			if (!exploitationDistrict)
			{
				continue;
			}

			if (remove)
			{
				defense.Armies[index].RemoveDescriptor(descriptor);
			}
			else
			{
				defense.Armies[index].SwapDescriptor(descriptor);
			}
		}
	}

	/// <summary>
	/// Read-only wrapper over the GUID-sorted list.
	/// </summary>
	public ReadOnlyCollection<City> Cities
	{
		get
		{
			return this.cities.AsReadOnly();
		}
	}

	/// <summary>
	/// Gets the main <see cref="City"/> that was created by the specified <see cref="Empire"/> at <see cref="Game"/> beginning.
	/// </summary>
	public City MainCity
	{
		get
		{
			return this.mainCity;
		}

		// Moves the MainCity marker: the old city loses the descriptor, or the bare tag when the
		// database has none, and the new city gains it. The setter is private, so only CreateCity,
		// CreateMainCityAtWorldPosition, ReadXml and OnRelease change it.
		private set
		{
			string tagMainCity = "MainCity";
			if (MainCity != null && MainCity.SimulationObject != null && MainCity.SimulationObject.Tags != null && SimulationDescriptorDatabase != null)
			{
				SimulationDescriptor simulationDescriptor;
				if (SimulationDescriptorDatabase.TryGetValue(tagMainCity, out simulationDescriptor))
				{
					MainCity.RemoveDescriptor(simulationDescriptor);
				}
				else
				{
					MainCity.SimulationObject.Tags.RemoveTag(tagMainCity);
				}
			}

			this.mainCity = value;

			if (MainCity != null && MainCity.SimulationObject != null && MainCity.SimulationObject.Tags != null && SimulationDescriptorDatabase != null)
			{
				SimulationDescriptor simulationDescriptor;
				if (SimulationDescriptorDatabase.TryGetValue(tagMainCity, out simulationDescriptor))
				{
					MainCity.AddDescriptor(simulationDescriptor, false);
				}
				else
				{
					MainCity.SimulationObject.Tags.AddTag(tagMainCity);
				}
			}
		}
	}

	/// <summary>
	/// One population specialty: its city property, the net per-population property read into
	/// PerPopulationValue, the working Value that MovePopulation changes, and a tie-break Priority.
	/// The instances are shared between cities and reloaded before each use.
	/// </summary>
	private class SpecializedPopulation
	{
		public SpecializedPopulation(StaticString propertyName, StaticString perPopulationNetPropertyName, int priority, float value = 0)
		{
			this.PropertyName = propertyName;
			this.PerPopulationNetPropertyName = perPopulationNetPropertyName;
			this.Value = value;
			this.Priority = priority;
		}

		public StaticString PropertyName { get; set; }

		public StaticString PerPopulationNetPropertyName { get; set; }

		public float Value { get; set; }

		public float PerPopulationValue { get; set; }

		public int Priority { get; set; }
	}

	/// <summary>
	/// Filled once in OnInitialize and reused as working state for whichever city is being
	/// processed.
	/// </summary>
	private List<SpecializedPopulation> specializedPopulations = new List<SpecializedPopulation>();

	/// <summary>
	/// Writes the specialty counts that AssignPopulationPreprocessor validated as base values,
	/// refreshes the city and notifies listeners; a zero or unknown city GUID or mismatched arrays
	/// end it without change.
	/// </summary>
	private IEnumerator AssignPopulationProcessor(OrderAssignPopulation order)
	{
		if (order.CityGuid == GameEntityGUID.Zero)
		{
			yield break;
		}

		// Get the city in the repository service
		IGameEntity gameEntity = null;
		if (!this.GameEntityRepositoryService.TryGetValue(order.CityGuid, out gameEntity))
		{
			// we can safetly move and actually the city doesn't exist anymore
			yield break;
		}

		if (!(gameEntity is City))
		{
			yield break;
		}

		if (order.PopulationNames == null || order.PopulationValues == null || order.PopulationNames.Length != order.PopulationValues.Length)
		{
			yield break;
		}

		City city = gameEntity as City;
		for (int i = 0; i < order.PopulationValues.Length; i++)
		{
			city.SetPropertyBaseValue(order.PopulationNames[i], order.PopulationValues[i]);
		}
		city.Refresh();

		if (PopulationRepartitionChanged != null)
		{
			PopulationRepartitionChanged(this, new PopulationRepartitionEventArgs(city));
		}

		yield break;
	}

	/// <summary>
	/// Accepts only a city of this empire, with specialty names, non-negative values, no repeated
	/// name, and a total equal to the current total of the named specialties. E.g. food 2 and
	/// industry 3 may become food 4 and industry 1, but not food 4 and industry 2.
	/// </summary>
	private bool AssignPopulationPreprocessor(OrderAssignPopulation order)
	{
		IGameEntity gameEntity = null;
		if (!this.GameEntityRepositoryService.TryGetValue(order.CityGuid, out gameEntity))
		{
			return false;
		}

		if (!(gameEntity is City))
		{
			return false;
		}

		City city = gameEntity as City;
		if (city.Empire != base.Empire)
		{
			return false;
		}

		if (order.PopulationNames == null || order.PopulationValues == null || order.PopulationNames.Length != order.PopulationValues.Length)
		{
			return false;
		}

		float cityPopulation = 0;
		float totalPopulation = 0;
		for (int i = 0; i < order.PopulationValues.Length; i++)
		{
			if (!this.IsSpecializedPopulationName(order.PopulationNames[i]) || order.PopulationValues[i] < 0)
			{
				return false;
			}

			for (int j = 0; j < i; j++)
			{
				if (order.PopulationNames[j] == order.PopulationNames[i])
				{
					return false;
				}
			}

			totalPopulation += order.PopulationValues[i];
			cityPopulation += city.GetPropertyValue(order.PopulationNames[i]);
		}

		if (System.Math.Abs(cityPopulation - totalPopulation) > float.Epsilon)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Linear match against the five registered specialty properties.
	/// </summary>
	private bool IsSpecializedPopulationName(StaticString propertyName)
	{
		for (int index = 0; index < this.specializedPopulations.Count; index++)
		{
			if (this.specializedPopulations[index].PropertyName == propertyName)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Applies a queued district improvement: drops a matching pending entry, extends the district,
	/// adds and registers the exploitation districts the preprocessor described (zero GUIDs
	/// skipped), builds any free point-of-interest improvement on the extended tile and refreshes
	/// the city.
	/// </summary>
	private IEnumerator CreateDistrictImprovementProcessor(OrderCreateDistrictImprovement order)
	{
		IGameEntity gameEntity = null;
		if (!GameEntityRepositoryService.TryGetValue(order.CityGameEntityGUID, out gameEntity))
		{
			yield break;
		}

		City city = gameEntity as City;
		if (city == null)
		{
			yield break;
		}

		District district = city.Districts.FirstOrDefault(iterator => iterator.WorldPosition == order.WorldPosition);
		if (district == null)
		{
			yield break;
		}

		// Removes a matching entry still waiting in pendingExtensions, so it is not posted again.
		for (int i = 0; i < pendingExtensions.Count; i++)
		{
			if (pendingExtensions[i].CityGameEntityGUID == order.CityGameEntityGUID && pendingExtensions[i].WorldPosition == order.WorldPosition)
			{
				pendingExtensions.RemoveAt(i);
				break;
			}
		}

		ExtendCityAt(city, district);

		// The new districts use the GUIDs and tile names the preprocessor stored in the order.
		if (order.DistrictTypeExploitationDescriptors != null && order.DistrictTypeExploitationDescriptors.Length > 0)
		{
			for (int index = 0; index < order.DistrictTypeExploitationDescriptors.Length; index++)
			{
				var districtTypeExploitationDescriptor = order.DistrictTypeExploitationDescriptors[index];
				if (districtTypeExploitationDescriptor.GameEntityGUID == GameEntityGUID.Zero)
				{
					continue;
				}

				district = CreateDistrict(districtTypeExploitationDescriptor.GameEntityGUID, districtTypeExploitationDescriptor.WorldPosition, DistrictType.Exploitation, districtTypeExploitationDescriptor.TerrainTypeName, districtTypeExploitationDescriptor.BiomeTypeName, districtTypeExploitationDescriptor.AnomalyTypeName, districtTypeExploitationDescriptor.RiverTypeName);
				if (district != null)
				{
					city.AddDistrict(district);
					this.UpdateDistrictSeparations(city, district);
					GameEntityRepositoryService.Register(district);
				}
			}
		}

		BuildFreePointOfInterestImprovement(city, order.WorldPosition);

		city.Refresh();
	}

	/// <summary>
	/// Accepts only an exploitation district of the city, and fills the order with a new
	/// exploitation district for each neighbour that is valid, not yet a district, in the city's
	/// region and exploitable, each with a fresh GUID and its tile mapping names.
	/// </summary>
	private bool CreateDistrictImprovementPreprocessor(OrderCreateDistrictImprovement order)
	{
		IGameEntity gameEntity = null;
		if (!GameEntityRepositoryService.TryGetValue(order.CityGameEntityGUID, out gameEntity))
		{
			return false;
		}

		City city = gameEntity as City;
		if (city == null)
		{
			return false;
		}

		District district = city.Districts.FirstOrDefault(iterator => iterator.WorldPosition == order.WorldPosition);
		if (district == null)
		{
			return false;
		}

		if (district.Type != DistrictType.Exploitation)
		{
			return false;
		}

		List<OrderCreateDistrictImprovement.DistrictTypeExploitationDescriptor> districtTypeExploitationDescriptors = new List<OrderCreateDistrictImprovement.DistrictTypeExploitationDescriptor>();

		int regionIndex = WorldPositionningService.GetRegionIndex(city.WorldPosition);

		for (int i = 0; i < DepartmentOfTheInterior.MaximumNumberOfNeighbourTiles; i++)
		{
			WorldPosition neighbourWorldPosition = WorldPositionningService.GetNeighbourTile(district.WorldPosition, (WorldOrientation)i, 1);
			if (!neighbourWorldPosition.IsValid)
			{
				continue;
			}

			if (city.Districts.Any(iterator => iterator.WorldPosition == neighbourWorldPosition))
			{
				continue;
			}

			// skip the different region neighbour.
			int neighbourRegionIndex = WorldPositionningService.GetRegionIndex(neighbourWorldPosition);
			if (neighbourRegionIndex != regionIndex)
			{
				continue;
			}

			bool isExploitable = WorldPositionningService.IsExploitable(neighbourWorldPosition, 0);
			if (!isExploitable)
			{
				continue;
			}

			OrderCreateDistrictImprovement.DistrictTypeExploitationDescriptor districtTypeExploitationDescriptor = new OrderCreateDistrictImprovement.DistrictTypeExploitationDescriptor();
			districtTypeExploitationDescriptor.GameEntityGUID = GameEntityRepositoryService.GenerateGUID();
			districtTypeExploitationDescriptor.WorldPosition = neighbourWorldPosition;
			byte terrainType = WorldPositionningService.GetTerrainType(neighbourWorldPosition);
			StaticString terrainTypeName = WorldPositionningService.GetTerrainTypeMappingName(terrainType);
			districtTypeExploitationDescriptor.TerrainTypeName = (string)terrainTypeName;
			byte anomalyType = WorldPositionningService.GetAnomalyType(neighbourWorldPosition);
			StaticString anomalyTypeName = WorldPositionningService.GetAnomalyTypeMappingName(anomalyType);
			districtTypeExploitationDescriptor.AnomalyTypeName = (string)anomalyTypeName;
			byte biomeType = WorldPositionningService.GetBiomeType(neighbourWorldPosition);
			StaticString biomeTypeName = WorldPositionningService.GetBiomeTypeMappingName(biomeType);
			districtTypeExploitationDescriptor.BiomeTypeName = (string)biomeTypeName;
			short riverId = WorldPositionningService.GetRiverId(neighbourWorldPosition);
			StaticString riverTypeName = WorldPositionningService.GetRiverTypeMappingName(riverId);
			districtTypeExploitationDescriptor.RiverTypeName = (string)riverTypeName;

			districtTypeExploitationDescriptors.Add(districtTypeExploitationDescriptor);
		}

		order.DistrictTypeExploitationDescriptors = districtTypeExploitationDescriptors.ToArray();

		return true;
	}

	/// <summary>
	/// Destroys a city of this empire: it is removed and unbound from its minor faction, then its
	/// queue, standard units (unregistered and disposed), hero, improvements and districts go, the
	/// city itself is unregistered and disposed, and visibility is recomputed.
	/// </summary>
	private IEnumerator DestroyCityProcessor(OrderDestroyCity order)
	{
		IGameEntity gameEntity = null;
		if (!GameEntityRepositoryService.TryGetValue(order.CityGuid, out gameEntity))
		{
			yield break;
		}

		if (!(gameEntity is City))
		{
			yield break;
		}

		City city = gameEntity as City;

		// Captured before RemoveCity, which sets city.Region to null.
		MinorEmpire minorEmpire = city.Region.MinorEmpire;
		RemoveCity(city);
		UnbindMinorEmpireToCity(city, minorEmpire);

		// Remove queue to the industry.
		DepartmentOfIndustry industry = base.Empire.GetAgency<DepartmentOfIndustry>();
		if (industry != null)
		{
			industry.RemoveQueueFrom<City>(city);
		}

		while (city.StandardUnits.Count > 0)
		{
			Unit unit = city.StandardUnits[0];
			city.RemoveUnit(unit);

			GameEntityRepositoryService.Unregister(unit);

			unit.Dispose();
		}

		if (city.Hero != null)
		{
			var education = base.Empire.GetAgency<DepartmentOfEducation>();

			education.UnassignHero(city.Hero);
		}

		for (int index = 0; index < city.CityImprovements.Count; index++)
		{
			GameEntityRepositoryService.Unregister(city.CityImprovements[index]);
		}

		for (int index = 0; index < city.Districts.Count; index++)
		{
			GameEntityRepositoryService.Unregister(city.Districts[index]);
		}

		GameEntityRepositoryService.Unregister(city);

		city.Dispose();

		VisibilityService.NotifyVisibilityHasChanged(base.Empire as Empire);
	}
	/// <summary>
	/// The city must belong to this empire.
	/// </summary>
	private bool DestroyCityPreprocessor(OrderDestroyCity order)
	{
		IGameEntity gameEntity = null;
		if (!GameEntityRepositoryService.TryGetValue(order.CityGuid, out gameEntity))
		{
			return false;
		}

		if (!(gameEntity is City))
		{
			return false;
		}

		City city = gameEntity as City;
		if (city.Empire != base.Empire)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Detaches the improvement from its city, refreshes the city and the empire's approval status,
	/// then unregisters the improvement.
	/// </summary>
	private IEnumerator DestroyCityImprovementProcessor(OrderDestroyCityImprovement order)
	{
		IGameEntity gameEntity = null;
		if (!GameEntityRepositoryService.TryGetValue(order.CityImprovementGUID, out gameEntity))
		{
			yield break;
		}

		if (!(gameEntity is CityImprovement))
		{
			yield break;
		}

		CityImprovement cityImprovement = gameEntity as CityImprovement;
		City city = cityImprovement.City;

		if (city != null)
		{
			city.RemoveCityImprovement(cityImprovement);
			city.Refresh(false);

			// Refresh the approval status.
			var agency = base.Empire.GetAgency<DepartmentOfHealth>();
			if (agency != null)
			{
				agency.RefreshApprovalStatus();
			}
		}

		GameEntityRepositoryService.Unregister(cityImprovement);
	}

	/// <summary>
	/// The improvement must still be listed among its city's improvements.
	/// </summary>
	private bool DestroyCityImprovementPreprocessor(OrderDestroyCityImprovement order)
	{
		IGameEntity gameEntity = null;
		if (!GameEntityRepositoryService.TryGetValue(order.CityImprovementGUID, out gameEntity))
		{
			return false;
		}

		if (!(gameEntity is CityImprovement))
		{
			return false;
		}

		CityImprovement cityImprovement = gameEntity as CityImprovement;
		if (cityImprovement.City == null)
		{
			return false;
		}

		if (!cityImprovement.City.CityImprovements.Any(match => match.GUID == cityImprovement.GUID))
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Removes the improvement through DestroyPointOfInterest and announces a destroyed village
	/// when the region's minor empire has one at that position.
	/// </summary>
	private IEnumerator DestroyPointOfInterestImprovementProcessor(OrderDestroyPointOfInterestImprovement order)
	{
		IGameEntity gameEntity = null;
		if (!GameEntityRepositoryService.TryGetValue(order.PointOfInterestGUID, out gameEntity))
		{
			yield break;
		}

		if (!(gameEntity is PointOfInterest))
		{
			yield break;
		}

		PointOfInterest pointOfInterest = gameEntity as PointOfInterest;
		DestroyPointOfInterest(pointOfInterest);
		Region region = this.WorldPositionningService.GetRegion(pointOfInterest.WorldPosition);
		Village village = (region.MinorEmpire == null) ? null : region.MinorEmpire.GetAgency<BarbarianCouncil>().GetVillageAt(pointOfInterest.WorldPosition);
		if (village != null)
		{
			this.EventService.Notify(new EventVillageDestroyed(base.Empire, village));
		}
	}

	/// <summary>
	/// Requires an existing improvement on a point that lies within a region.
	/// </summary>
	private bool DestroyPointOfInterestImprovementPreprocessor(OrderDestroyPointOfInterestImprovement order)
	{
		IGameEntity gameEntity = null;
		if (!GameEntityRepositoryService.TryGetValue(order.PointOfInterestGUID, out gameEntity))
		{
			return false;
		}

		if (!(gameEntity is PointOfInterest))
		{
			return false;
		}

		PointOfInterest pointOfInterest = gameEntity as PointOfInterest;
		if (pointOfInterest.PointOfInterestImprovement == null)
		{
			return false;
		}

		Region region = WorldPositionningService.GetRegion(pointOfInterest.WorldPosition);
		if (region == null)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Relies on the preprocessor having found the city and filled FinalFromValue and FinalToValue.
	/// </summary>
	private IEnumerator MovePopulationProcessor(OrderMovePopulation order)
	{
		City city = cities.Find((City match) => match.GUID == order.CityGUID);
		city.SetPropertyBaseValue(order.FromPropertyName, order.FinalFromValue);
		city.SetPropertyBaseValue(order.ToPropertyName, order.FinalToValue);

		city.Refresh();

		if (PopulationRepartitionChanged != null)
		{
			PopulationRepartitionChanged(this, new PopulationRepartitionEventArgs(city));
		}

		yield break;
	}

	/// <summary>
	/// Moves a whole number of specialists between two different specialties of one of this
	/// empire's cities. Counts are rounded, so moving 2 from 3 food to 1 industry stores final
	/// values 1 and 3.
	/// </summary>
	private bool MovePopulationPreprocessor(OrderMovePopulation order)
	{
		City city = cities.Find((City match) => match.GUID == order.CityGUID);
		if (city == null)
		{
			return false;
		}

		if (order.FromPropertyName == order.ToPropertyName)
		{
			return false;
		}

		if (order.MovedAmount <= 0)
		{
			return false;
		}

		int fromValue = Mathf.RoundToInt(city.GetPropertyValue(order.FromPropertyName));
		if (fromValue < order.MovedAmount)
		{
			return false;
		}

		int toValue = Mathf.RoundToInt(city.GetPropertyValue(order.ToPropertyName));
		order.FinalFromValue = fromValue - order.MovedAmount;
		order.FinalToValue = toValue + order.MovedAmount;

		return true;
	}

	/// <summary>
	/// Pacifies the village for this empire. If a city holds the region, its owner's department
	/// binds the faction and keeps its growth progress; then the negated cost stored by the
	/// preprocessor is charged and the pacification announced.
	/// </summary>
	private IEnumerator BribeVillageProcessor(OrderBribeVillage order)
	{
		Region region = this.WorldPositionningService.GetRegion(order.VillageWorldPosition);
		if (region == null || region.MinorEmpire == null)
		{
			yield break;
		}

		BarbarianCouncil barbarianCouncil = region.MinorEmpire.GetAgency<BarbarianCouncil>();
		if (barbarianCouncil == null)
		{
			yield break;
		}

		Village village = barbarianCouncil.GetVillageAt(order.VillageWorldPosition);
		if (village == null || village.HasBeenPacified)
		{
			yield break;
		}

		// This empire is passed as the pacifier.
		barbarianCouncil.PacifyVillage(village, new global::Empire[1] { base.Empire as Empire });

		if (region.City != null)
		{
			// The city may belong to another empire, so its own department binds the faction and
			// rescales its growth.
			DepartmentOfTheInterior interior = region.City.Empire.GetAgency<DepartmentOfTheInterior>();
			float previousPopulation = region.City.GetPropertyValue(SimulationProperties.Population);

			interior.BindMinorFactionToCity(region.City, region.MinorEmpire);
			interior.ForceGrowthToCurrentPopulation(region.City, previousPopulation);
		}

		// BribeCost is stored negative by the preprocessor, so this withdraws money.
		this.departmentOfTheTreasury.TryTransferResources(base.Empire, DepartmentOfTheTreasury.Resources.EmpireMoney, order.BribeCost);
		this.EventService.Notify(new EventVillagePacified(base.Empire, village));
	}

	/// <summary>
	/// Accepts an unpacified village; its cost is the village empire's BribeCost converted to money
	/// and reduced by buyout reductions, then negated, checked against the treasury and stored in
	/// the order.
	/// </summary>
	private bool BribeVillagePreprocessor(OrderBribeVillage order)
	{
		Region region = this.WorldPositionningService.GetRegion(order.VillageWorldPosition);
		if (region == null || region.MinorEmpire == null)
		{
			return false;
		}

		BarbarianCouncil agency = region.MinorEmpire.GetAgency<BarbarianCouncil>();
		if (agency == null)
		{
			return false;
		}

		Village villageAt = agency.GetVillageAt(order.VillageWorldPosition);
		if (villageAt == null || villageAt.HasBeenPacified)
		{
			return false;
		}

		float propertyValue = villageAt.Empire.GetPropertyValue(SimulationProperties.BribeCost);
		float bribeCost = DepartmentOfTheTreasury.ConvertCostsTo(DepartmentOfTheTreasury.Resources.EmpireMoney, "Bribe", propertyValue, base.Empire);
		bribeCost = DepartmentOfTheTreasury.ComputeCostWithReduction(Empire, bribeCost, "Bribe", CostReduction.ReductionType.Buyout);
		bribeCost *= -1f;

		if (!this.departmentOfTheTreasury.IsTransferOfResourcePossible(this.Empire, DepartmentOfTheTreasury.Resources.EmpireMoney, ref bribeCost))
		{
			return false;
		}

		order.BribeCost = bribeCost;

		return true;
	}

	/// <summary>
	/// Applies each instruction in order, assimilating or deassimilating and announcing each one,
	/// then charges the summed cost. A faction name the database lacks stops the processor before
	/// later instructions and before the charge.
	/// </summary>
	private IEnumerator AssimilateFactionProcessor(OrderAssimilateFaction order)
	{
		Faction faction = null;
		for (int index = 0; index < order.Instructions.Length; index++)
		{
			if (!this.FactionDatabase.TryGetValue(order.Instructions[index].FactionName, out faction))
			{
				yield break;
			}

			if (order.Instructions[index].AssimilationState)
			{
				this.AssimilateMinorFaction(faction as MinorFaction);
			}
			else
			{
				this.DeassimilateFaction(faction);
			}

			if (this.EventService != null)
			{
				EventFactionAssimilated eventFactionAssimilated = new EventFactionAssimilated(base.Empire, faction, order.Instructions[index].AssimilationState);
				this.EventService.Notify(eventFactionAssimilated);
			}
		}

		// AssimilationCost holds the negated sum added up by the preprocessor.
		this.departmentOfTheTreasury.TryTransferResources(base.Empire, "EmpirePoint", order.AssimilationCost);
	}

	/// <summary>
	/// Validates instructions against a running count of assimilated factions. Adding needs a minor
	/// faction not yet assimilated, a pacified village in one of this empire's city regions and an
	/// affordable cost, summed negated into the order; removing needs an assimilated one. The final
	/// count may not exceed MinorFactionSlotCount, so 2 held with one added and one removed stays
	/// 2.
	/// </summary>
	private bool AssimilateFactionPreprocessor(OrderAssimilateFaction order)
	{
		Faction faction = null;
		int numberOfAssimilatedFactions = assimilatedFactions.Count;

		for (int index = 0; index < order.Instructions.Length; index++)
		{
			if (StaticString.IsNullOrEmpty(order.Instructions[index].FactionName))
			{
				return false;
			}

			if (!FactionDatabase.TryGetValue(order.Instructions[index].FactionName, out faction))
			{
				return false;
			}

			if (!(faction is MinorFaction))
			{
				return false;
			}

			var isAlreadyAssimilated = assimilatedFactions.Exists(match => match.Name == faction.Name);

			if (order.Instructions[index].AssimilationState == true)
			{
				if (isAlreadyAssimilated)
				{
					return false;
				}

				bool minorFactionPacifiedAtLeastOneCity = false;
				for (int i = 0; i < cities.Count; i++)
				{
					if (cities[i].Region.MinorEmpire != null && cities[i].Region.MinorEmpire.Faction.Name == faction.Name)
					{
						var barbarianCouncil = cities[i].Region.MinorEmpire.GetAgency<BarbarianCouncil>();
						minorFactionPacifiedAtLeastOneCity = barbarianCouncil.HasAtLeastOneVillagePacified;
						if (minorFactionPacifiedAtLeastOneCity)
						{
							break;
						}
					}
				}

				if (!minorFactionPacifiedAtLeastOneCity)
				{
					return false;
				}

				float assimilationCost = -DepartmentOfTheInterior.GetAssimilationCost(base.Empire);
				if (!departmentOfTheTreasury.IsTransferOfResourcePossible(Empire, SimulationProperties.EmpirePoint, ref assimilationCost))
				{
					return false;
				}

				order.AssimilationCost += assimilationCost;

				numberOfAssimilatedFactions++;
			}
			else
			{
				if (!isAlreadyAssimilated)
				{
					return false;
				}

				numberOfAssimilatedFactions--;
			}
		}

		float minorFactionSlotCount = Empire.GetPropertyValue(SimulationProperties.MinorFactionSlotCount);
		if (numberOfAssimilatedFactions > minorFactionSlotCount)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Requires this empire's city, the buyout trait, a cooldown of zero, the money cost, and room
	/// to raise the growth stock to the upper limit.
	/// </summary>
	private bool BuyOutPopulationPreprocessor(OrderBuyOutPopulation order)
	{
		IGameEntity gameEntity = null;
		if (!this.GameEntityRepositoryService.TryGetValue(order.CityGuid, out gameEntity))
		{
			return false;
		}

		if (!(gameEntity is City))
		{
			return false;
		}

		City city = gameEntity as City;
		if (city.Empire != base.Empire || !DepartmentOfTheInterior.CanBuyoutPopulation(city))
		{
			return false;
		}

		if (base.Empire.GetPropertyValue(SimulationProperties.PopulationBuyoutCooldown) > 0f)
		{
			return false;
		}

		// Negated so IsTransferOfResourcePossible checks a withdrawal.
		float constructionCostForBuyout = -DepartmentOfTheTreasury.GetPopulationBuyOutCost(city);
		if (!this.departmentOfTheTreasury.IsTransferOfResourcePossible(city.Empire, DepartmentOfTheTreasury.Resources.EmpireMoney, ref constructionCostForBuyout))
		{
			return false;
		}

		float population = city.GetPropertyValue(SimulationProperties.Population);
		float growthMin, growthMax;
		var departmentOfTheInterior = city.Empire.GetAgency<DepartmentOfTheInterior>();
		departmentOfTheInterior.GetGrowthLimits(population, out growthMin, out growthMax);
		float growthStock = city.GetPropertyValue(SimulationProperties.CityGrowthStock);
		// Growth needed to reach the upper limit, e.g. limits 30 and 50 with stock 40 need 10.
		float neededGrowth = growthMax - growthStock;

		if (!this.departmentOfTheTreasury.IsTransferOfResourcePossible(city, DepartmentOfTheTreasury.Resources.CityGrowth, ref neededGrowth))
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Charges the buyout and tops the growth stock up to the upper limit for the current
	/// population, so ComputeCityPopulation adds one point. It then sets the cooldown to its
	/// maximum and notifies listeners.
	/// </summary>
	private IEnumerator BuyOutPopulationProcessor(OrderBuyOutPopulation order)
	{
		if (order.CityGuid == GameEntityGUID.Zero)
		{
			yield break;
		}

		// Get the city in the repository service
		IGameEntity gameEntity = null;
		if (!this.GameEntityRepositoryService.TryGetValue(order.CityGuid, out gameEntity))
		{
			// we can safetly move and actually the city doesn't exist anymore
			yield break;
		}

		if (!(gameEntity is City))
		{
			yield break;
		}

		City city = gameEntity as City;

		var constructionCostForBuyout = -DepartmentOfTheTreasury.GetPopulationBuyOutCost(city);
		if (!this.departmentOfTheTreasury.TryTransferResources(city.Empire, DepartmentOfTheTreasury.Resources.EmpireMoney, constructionCostForBuyout))
		{
			yield break;
		}

		float population = city.GetPropertyValue(SimulationProperties.Population);

		var departmentOfTheInterior = city.Empire.GetAgency<DepartmentOfTheInterior>();
		float growthMin, growthMax;
		departmentOfTheInterior.GetGrowthLimits(population, out growthMin, out growthMax);
		float growthStock = city.GetPropertyValue(SimulationProperties.CityGrowthStock);
		float neededGrowth = growthMax - growthStock;

		if (!this.departmentOfTheTreasury.TryTransferResources(city, DepartmentOfTheTreasury.Resources.CityGrowth, neededGrowth))
		{
			yield break;
		}

		departmentOfTheInterior.ComputeCityPopulation(city);

		// The cooldown restarts from its maximum; the turn-end pass counts it down.
		city.Empire.SetPropertyBaseValue(SimulationProperties.PopulationBuyoutCooldown, city.Empire.GetPropertyValue(SimulationProperties.MaximumPopulationBuyoutCooldown));

		if (PopulationRepartitionChanged != null)
		{
			PopulationRepartitionChanged(this, new PopulationRepartitionEventArgs(city));
		}
	}

	/// <summary>
	/// Forwards the auction instructions to the event service.
	/// </summary>
	private IEnumerator BailiffReportProcessor(OrderBailiffReport order)
	{
		this.EventService.Notify(new EventBailiffReport(base.Empire, order.AuctionInstructions));
		yield break;
	}

	/// <summary>
	/// Requires a non-empty name and a valid GUID that the repository knows.
	/// </summary>
	private bool ChangeEntityUserDefinedNamePreprocessor(OrderChangeEntityUserDefinedName order)
	{
		if (string.IsNullOrEmpty(order.UserDefinedName))
		{
			return false;
		}

		if (!order.GameEntityGUID.IsValid)
		{
			return false;
		}

		IGameEntity gameEntity;
		if (!this.GameEntityRepositoryService.TryGetValue(order.GameEntityGUID, out gameEntity))
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Sets the UserDefinedName property by reflection on any entity type that has one; other
	/// entities are left unchanged.
	/// </summary>
	private IEnumerator ChangeEntityUserDefinedNameProcessor(OrderChangeEntityUserDefinedName order)
	{
		IGameEntity gameEntity;
		if (this.GameEntityRepositoryService.TryGetValue(order.GameEntityGUID, out gameEntity))
		{
			PropertyInfo propertyInfo = gameEntity.GetType().GetProperty("UserDefinedName");
			if (propertyInfo != null)
			{
				propertyInfo.SetValue(gameEntity, order.UserDefinedName, null);
			}
		}

		yield break;
	}

	/// <summary>
	/// Allows renaming only a region that holds one of this empire's cities; an exception while
	/// reading the world counts as a refusal.
	/// </summary>
	private bool ChangeRegionUserDefinedNamePreprocessor(OrderChangeRegionUserDefinedName order)
	{
		if (string.IsNullOrEmpty(order.UserDefinedName))
		{
			return false;
		}

		try
		{
			World world = (this.GameService.Game as Game).World;
			if (0 <= order.RegionIndex && order.RegionIndex < world.Regions.Length)
			{
				// AddCity links each city to its region, so this matches regions this empire
				// holds.
				bool isRegionColonized = this.cities.Exists((City match) => match.Region.Index == order.RegionIndex);
				if (isRegionColonized)
				{
					return true;
				}
			}
		}
		catch
		{
		}

		return false;
	}

	/// <summary>
	/// Renames the region; failures are swallowed.
	/// </summary>
	private IEnumerator ChangeRegionUserDefinedNameProcessor(OrderChangeRegionUserDefinedName order)
	{
		if (!string.IsNullOrEmpty(order.UserDefinedName))
		{
			try
			{
				Region region = (this.GameService.Game as Game).World.Regions[order.RegionIndex];
				region.UserDefinedName = order.UserDefinedName;
			}
			catch
			{
			}
		}

		yield break;
	}

	/// <summary>
	/// Validates a colonizing army and prepares everything the processor needs: the settler unit, a
	/// city GUID with the army locked to it, the centre tile names, six neighbour district
	/// descriptors, and free city improvements (city improvements with no costs whose prerequisites
	/// pass).
	/// </summary>
	private bool ColonizePreprocessor(OrderColonize order)
	{
		//if the ArmyGuid is invalid, we cannot perform the order.
		if (!order.ArmyGuid.IsValid)
		{
			return false;
		}

		//Army should be entity
		DepartmentOfDefense agency = base.Empire.GetAgency<DepartmentOfDefense>();
		Army army = agency.GetArmy(order.ArmyGuid);
		if (army == null)
		{
			return false;
		}

		// ArmyAction should exist
		if (order.ArmyActionName == null)
		{
			return false;
		}

		//The army should not be locked.
		if (army.IsLocked)
		{
			return false;
		}

		IDatabase<ArmyAction> database = Databases.GetDatabase<ArmyAction>(false);
		ArmyAction armyAction = database.GetValue(order.ArmyActionName);
		if (armyAction == null)
		{
			return false;
		}

		if (!this.CanColonizeRegion(army.WorldPosition, armyAction, false))
		{
			return false;
		}

		// initialize
		order.SettlerGUID = GameEntityGUID.Zero;

		// search for settler
		foreach (Unit unit in army.Units)
		{
			// The first unit able to colonize is removed by the processor; without one,
			// SettlerGUID stays zero and no unit is removed.
			if (unit.CheckUnitAbility(UnitAbility.ReadonlyColonize, -1))
			{
				order.SettlerGUID = unit.GUID;
				break;
			}
		}

		int regionIndex = WorldPositionningService.GetRegionIndex(army.WorldPosition);
		
		// The army stays locked with the city GUID until the processor unlocks it.
		order.CityGUID = GameEntityRepositoryService.GenerateGUID();
		((ILockableTarget)army).Lock(order.CityGUID, true);
		order.DistrictEntityGUID = GameEntityRepositoryService.GenerateGUID();
		byte terrainType = WorldPositionningService.GetTerrainType(army.WorldPosition);
		order.TerrainTypeName = WorldPositionningService.GetTerrainTypeMappingName(terrainType);
		byte biomeType = WorldPositionningService.GetBiomeType(army.WorldPosition);
		order.BiomeTypeName = WorldPositionningService.GetBiomeTypeMappingName(biomeType);
		byte anomalyType = WorldPositionningService.GetAnomalyType(army.WorldPosition);
		order.AnomalyTypeName = WorldPositionningService.GetAnomalyTypeMappingName(anomalyType);
		short riverId = WorldPositionningService.GetRiverId(army.WorldPosition);
		order.RiverTypeName = WorldPositionningService.GetRiverTypeMappingName(riverId);
		int count = DepartmentOfTheInterior.MaximumNumberOfNeighbourTiles;
		// The array has six slots; a zero GUID marks a neighbour that is off the map, in another
		// region or not exploitable, and the processor skips it.
		order.DistrictDescriptors = new OrderCreateCity.DistrictDescriptor[count];

		for (int index = 0; index < count; index++)
		{
			WorldPosition neighbourWorldPosition = WorldPositionningService.GetNeighbourTile(army.WorldPosition, (WorldOrientation)index, 1);
			if (!neighbourWorldPosition.IsValid)
			{
				order.DistrictDescriptors[index].GameEntityGUID = GameEntityGUID.Zero;
				continue;
			}

			int neighbourRegionIndex = WorldPositionningService.GetRegionIndex(neighbourWorldPosition);
			if (regionIndex != neighbourRegionIndex)
			{
				order.DistrictDescriptors[index].GameEntityGUID = GameEntityGUID.Zero;
				continue;
			}

			bool isExploitable = WorldPositionningService.IsExploitable(neighbourWorldPosition, 0);
			if (!isExploitable)
			{
				order.DistrictDescriptors[index].GameEntityGUID = GameEntityGUID.Zero;
				continue;
			}

			order.DistrictDescriptors[index].GameEntityGUID = GameEntityRepositoryService.GenerateGUID();
			order.DistrictDescriptors[index].WorldPosition = neighbourWorldPosition;
			order.DistrictDescriptors[index].DistrictType = DistrictType.Exploitation;
			terrainType = WorldPositionningService.GetTerrainType(neighbourWorldPosition);
			order.DistrictDescriptors[index].TerrainTypeName = WorldPositionningService.GetTerrainTypeMappingName(terrainType);
			anomalyType = WorldPositionningService.GetAnomalyType(neighbourWorldPosition);
			order.DistrictDescriptors[index].AnomalyTypeName = WorldPositionningService.GetAnomalyTypeMappingName(anomalyType);
			biomeType = WorldPositionningService.GetBiomeType(neighbourWorldPosition);
			order.DistrictDescriptors[index].BiomeTypeName = WorldPositionningService.GetBiomeTypeMappingName(biomeType);
			riverId = WorldPositionningService.GetRiverId(neighbourWorldPosition);
			order.DistrictDescriptors[index].RiverTypeName = WorldPositionningService.GetRiverTypeMappingName(riverId);
		}

		var freeCityImprovements = new List<OrderCreateCity.FreeCityImprovement>();
		DepartmentOfIndustry departmentOfIndustry = base.Empire.GetAgency<DepartmentOfIndustry>();
		IEnumerable<DepartmentOfIndustry.ConstructibleElement> availableConstructibleElementsAsEnumerable = departmentOfIndustry.ConstructibleElementDatabase.GetAvailableConstructibleElementsAsEnumerable(new StaticString[0]);
		List<StaticString> failureFlags = new List<StaticString>();
		foreach (DepartmentOfIndustry.ConstructibleElement constructibleElement in availableConstructibleElementsAsEnumerable)
		{
			if (constructibleElement.Category == CityImprovementDefinition.ReadOnlyCategory)
			{
				if (constructibleElement.Costs == null || constructibleElement.Costs.Length == 0)
				{
					failureFlags.Clear();
					DepartmentOfTheTreasury.CheckConstructiblePrerequisites(this.Empire, constructibleElement, ref failureFlags, ConstructionFlags.Prerequisite);
					if (!failureFlags.Contains(ConstructionFlags.Discard))
					{
						var item = new OrderCreateCity.FreeCityImprovement
						{
							GameEntityGUID = this.GameEntityRepositoryService.GenerateGUID(),
							FreeCityImprovementName = constructibleElement.Name,
						};

						freeCityImprovements.Add(item);
					}
				}
			}
		}

		order.FreeCityImprovements = freeCityImprovements.ToArray();

		return true;
	}

	/// <summary>
	/// Founds the city from the prepared order: centre and neighbour districts, queue, ownership
	/// and registration, minor faction binding, settler population, free improvements, growth
	/// stock, free point-of-interest improvement and approval. It then removes the settler, rewards
	/// the hero, moves the cursor to the city if the army was selected, unlocks the army, removes
	/// it when empty and announces the colonization.
	/// </summary>
	private IEnumerator ColonizeProcessor(OrderColonize order)
	{
		if (order.ArmyGuid == GameEntityGUID.Zero)
		{
			yield break;
		}

		if (order.CityGUID == GameEntityGUID.Zero)
		{
			yield break;
		}

		DepartmentOfDefense departmentOfDefense = base.Empire.GetAgency<DepartmentOfDefense>();
		Army army = departmentOfDefense.GetArmy(order.ArmyGuid);
		if (army == null)
		{
			yield break;
		}

		City city = this.CreateCity(order.CityGUID, army.WorldPosition, order.DistrictEntityGUID, order.TerrainTypeName, order.BiomeTypeName, order.AnomalyTypeName, order.RiverTypeName);
		for (int index = 0; index < order.DistrictDescriptors.Length; index++)
		{
			if (order.DistrictDescriptors[index].GameEntityGUID == GameEntityGUID.Zero)
			{
				continue;
			}

			District district = this.CreateDistrict(order.DistrictDescriptors[index].GameEntityGUID, order.DistrictDescriptors[index].WorldPosition, order.DistrictDescriptors[index].DistrictType, order.DistrictDescriptors[index].TerrainTypeName, order.DistrictDescriptors[index].BiomeTypeName, order.DistrictDescriptors[index].AnomalyTypeName, order.DistrictDescriptors[index].RiverTypeName);
			city.AddDistrict(district);
			this.UpdateDistrictSeparations(city, district);
		}

		IDatabase<ArmyAction> armyActionDatabase = Databases.GetDatabase<ArmyAction>(false);
		ArmyAction armyAction = armyActionDatabase.GetValue(order.ArmyActionName);

		//Manage city queue
		DepartmentOfIndustry departmentOfIndustry = base.Empire.GetAgency<DepartmentOfIndustry>();
		if (departmentOfIndustry != null)
		{
			departmentOfIndustry.AddQueueTo<City>(city);
		}

		this.AddCity(city);
		this.GameEntityRepositoryService.Register(city);
		for (int tileIndex = 0; tileIndex < city.Districts.Count; tileIndex++)
		{
			this.GameEntityRepositoryService.Register(city.Districts[tileIndex]);
		}
		this.BindMinorFactionToCity(city, city.Region.MinorEmpire);

		// Initialize the city with very few pop.
		float wantedPopulation = this.Empire.GetPropertyValue(SimulationProperties.PopulationAmountContainedBySettler);
		city.SetPropertyBaseValue(SimulationProperties.Population, wantedPopulation);

		// Apply free city improvements
		if (order.FreeCityImprovements != null)
		{
			for (int index = 0; index < order.FreeCityImprovements.Length; index++)
			{
				DepartmentOfIndustry.ConstructibleElement constructibleElement;
				if (departmentOfIndustry.ConstructibleElementDatabase.TryGetValue(order.FreeCityImprovements[index].FreeCityImprovementName, out constructibleElement))
				{
					CityImprovement cityImprovement = this.CreateCityImprovement(constructibleElement, order.FreeCityImprovements[index].GameEntityGUID);
					if (cityImprovement != null)
					{
						city.AddCityImprovement(cityImprovement);
					}
				}
			}
		}

		city.Refresh(true);
		this.ForceGrowthToCurrentPopulation(city, 0);

		BuildFreePointOfInterestImprovement(city, city.WorldPosition);

		// Refresh the approval status.
		var departmentOfHealth = base.Empire.GetAgency<DepartmentOfHealth>();
		if (departmentOfHealth != null)
		{
			departmentOfHealth.RefreshApprovalStatus();
		}

		IGameEntity settler;
		if (GameEntityRepositoryService.TryGetValue(order.SettlerGUID, out settler))
		{
			Unit settlerUnit = settler as Unit;
			if (settlerUnit != null)
			{
				army.RemoveUnit(settlerUnit);
				this.GameEntityRepositoryService.Unregister(settlerUnit);
				settlerUnit.Dispose();
			}
		}

		if (army.Hero != null && armyAction.ExperienceReward > 0f)
		{
			army.Hero.GainXp(armyAction.ExperienceReward);
		}

		ICursorTargetService cursorTargetService = Cyrotor.Unity.Framework.Services.GetService<ICursorTargetService>();
		if (cursorTargetService != null)
		{
			var selection = cursorTargetService.SelectedCursorTargets;
			for (int i = 0; i < selection.Count; i++)
			{
				ArmyWorldCursorTarget target = selection[i] as ArmyWorldCursorTarget;
				if (target != null && target.WorldArmy.Army.GUID == army.GUID)
				{
					ICursorService cursorService = Cyrotor.Unity.Framework.Services.GetService<ICursorService>();
					if (cursorService != null)
					{
						// The cursor switches only when the colonizing army is among the selected
						// cursor targets.
						cursorService.ChangeCursor(typeof(DistrictWorldCursor), city);
					}

					break;
				}
			}
		}

		((ILockableTarget)army).Lock(order.CityGUID, false);
		// Remove the army if it is empty.
		if (army.IsEmpty)
		{
			// An army left empty once the settler is gone is removed.
			departmentOfDefense.RemoveArmy(army);
		}

		// Notifie event
		this.EventService.Notify(new EventColonize(base.Empire, city));
	}

	/// <summary>
	/// Same preparation as ColonizePreprocessor without an army: the tile must be free and
	/// constructible for a city centre by the ordering empire, and free improvements are those
	/// tagged free rather than those with no costs.
	/// </summary>
	private bool CreateCityPreprocessor(OrderCreateCity order)
	{
		Region region = WorldPositionningService.GetRegion(order.WorldPosition);
		if (region.City != null)
		{
			return false;
		}

		int checkMask = (int)1 << (int)order.EmpireIndex;
		bool isConstructible = WorldPositionningService.IsConstructible(order.WorldPosition, WorldPositionning.PreventsDistrictTypeCenterConstruction, checkMask);
		if (!isConstructible)
		{
			return false;
		}

		order.GameEntityGUID = GameEntityRepositoryService.GenerateGUID();
		order.DistrictEntityGUID = GameEntityRepositoryService.GenerateGUID();
		byte terrainType = WorldPositionningService.GetTerrainType(order.WorldPosition);
		order.TerrainTypeName = WorldPositionningService.GetTerrainTypeMappingName(terrainType);
		byte biomeType = WorldPositionningService.GetBiomeType(order.WorldPosition);
		order.BiomeTypeName = WorldPositionningService.GetBiomeTypeMappingName(biomeType);
		byte anomalyType = WorldPositionningService.GetAnomalyType(order.WorldPosition);
		order.AnomalyTypeName = WorldPositionningService.GetAnomalyTypeMappingName(anomalyType);
		short riverId = WorldPositionningService.GetRiverId(order.WorldPosition);
		order.RiverTypeName = WorldPositionningService.GetRiverTypeMappingName(riverId);
		int count = DepartmentOfTheInterior.MaximumNumberOfNeighbourTiles;
		order.DistrictDescriptors = new OrderCreateCity.DistrictDescriptor[count];

		for (int index = 0; index < count; index++)
		{
			WorldPosition neighbourWorldPosition = WorldPositionningService.GetNeighbourTile(order.WorldPosition, (WorldOrientation)index, 1);
			if (!neighbourWorldPosition.IsValid)
			{
				order.DistrictDescriptors[index].GameEntityGUID = GameEntityGUID.Zero;
				continue;
			}

			int neighbourRegionIndex = WorldPositionningService.GetRegionIndex(neighbourWorldPosition);
			if (region.Index != neighbourRegionIndex)
			{
				order.DistrictDescriptors[index].GameEntityGUID = GameEntityGUID.Zero;
				continue;
			}

			bool isExploitable = WorldPositionningService.IsExploitable(neighbourWorldPosition, 0);
			if (!isExploitable)
			{
				order.DistrictDescriptors[index].GameEntityGUID = GameEntityGUID.Zero;
				continue;
			}

			order.DistrictDescriptors[index].GameEntityGUID = GameEntityRepositoryService.GenerateGUID();
			order.DistrictDescriptors[index].WorldPosition = neighbourWorldPosition;
			order.DistrictDescriptors[index].DistrictType = DistrictType.Exploitation;
			terrainType = WorldPositionningService.GetTerrainType(neighbourWorldPosition);
			order.DistrictDescriptors[index].TerrainTypeName = WorldPositionningService.GetTerrainTypeMappingName(terrainType);
			anomalyType = WorldPositionningService.GetAnomalyType(neighbourWorldPosition);
			order.DistrictDescriptors[index].AnomalyTypeName = WorldPositionningService.GetAnomalyTypeMappingName(anomalyType);
			biomeType = WorldPositionningService.GetBiomeType(neighbourWorldPosition);
			order.DistrictDescriptors[index].BiomeTypeName = WorldPositionningService.GetBiomeTypeMappingName(biomeType);
			riverId = WorldPositionningService.GetRiverId(neighbourWorldPosition);
			order.DistrictDescriptors[index].RiverTypeName = WorldPositionningService.GetRiverTypeMappingName(riverId);
		}

		var freeCityImprovements = new List<OrderCreateCity.FreeCityImprovement>();
		DepartmentOfIndustry departmentOfIndustry = base.Empire.GetAgency<DepartmentOfIndustry>();
		IEnumerable<DepartmentOfIndustry.ConstructibleElement> availableConstructibleElementsAsEnumerable = departmentOfIndustry.ConstructibleElementDatabase.GetAvailableConstructibleElementsAsEnumerable(new StaticString[0]);
		List<StaticString> failureFlags = new List<StaticString>();
		foreach (DepartmentOfIndustry.ConstructibleElement constructibleElement in availableConstructibleElementsAsEnumerable)
		{
			if (constructibleElement.Category == CityImprovementDefinition.ReadOnlyCategory)
			{
				if (constructibleElement.Tags.Contains(ConstructibleElement.TagFree))
				{
					failureFlags.Clear();
					DepartmentOfTheTreasury.CheckConstructiblePrerequisites(this.Empire, constructibleElement, ref failureFlags, ConstructionFlags.Prerequisite);
					if (!failureFlags.Contains(ConstructionFlags.Discard))
					{
						var item = new OrderCreateCity.FreeCityImprovement
						{
							GameEntityGUID = this.GameEntityRepositoryService.GenerateGUID(),
							FreeCityImprovementName = constructibleElement.Name,
						};

						freeCityImprovements.Add(item);
					}
				}
			}
		}

		order.FreeCityImprovements = freeCityImprovements.ToArray();

		return true;
	}

	/// <summary>
	/// Same sequence as ColonizeProcessor without army handling; here population is set after the
	/// free improvements are added.
	/// </summary>
	private IEnumerator CreateCityProcessor(OrderCreateCity order)
	{
		if (order.GameEntityGUID == GameEntityGUID.Zero)
		{
			yield break;
		}

		City city = this.CreateCity(order.GameEntityGUID, order.WorldPosition, order.DistrictEntityGUID, order.TerrainTypeName, order.BiomeTypeName, order.AnomalyTypeName, order.RiverTypeName);
		for (int index = 0; index < order.DistrictDescriptors.Length; index++)
		{
			if (order.DistrictDescriptors[index].GameEntityGUID == GameEntityGUID.Zero)
			{
				continue;
			}

			District district = this.CreateDistrict(order.DistrictDescriptors[index].GameEntityGUID, order.DistrictDescriptors[index].WorldPosition, order.DistrictDescriptors[index].DistrictType, order.DistrictDescriptors[index].TerrainTypeName, order.DistrictDescriptors[index].BiomeTypeName, order.DistrictDescriptors[index].AnomalyTypeName, order.DistrictDescriptors[index].RiverTypeName);
			city.AddDistrict(district);
			this.UpdateDistrictSeparations(city, district);
		}

		//Manage city queue
		DepartmentOfIndustry departmentOfIndustry = base.Empire.GetAgency<DepartmentOfIndustry>();
		if (departmentOfIndustry != null)
		{
			departmentOfIndustry.AddQueueTo<City>(city);
		}

		this.AddCity(city);
		this.GameEntityRepositoryService.Register(city);
		for (int tileIndex = 0; tileIndex < city.Districts.Count; tileIndex++)
		{
			this.GameEntityRepositoryService.Register(city.Districts[tileIndex]);
		}
		this.BindMinorFactionToCity(city, city.Region.MinorEmpire);

		// Apply free city improvements
		if (order.FreeCityImprovements != null)
		{
			for (int index = 0; index < order.FreeCityImprovements.Length; index++)
			{
				DepartmentOfIndustry.ConstructibleElement constructibleElement;
				if (departmentOfIndustry.ConstructibleElementDatabase.TryGetValue(order.FreeCityImprovements[index].FreeCityImprovementName, out constructibleElement))
				{
					CityImprovement cityImprovement = this.CreateCityImprovement(constructibleElement, order.FreeCityImprovements[index].GameEntityGUID);
					if (cityImprovement != null)
					{
						city.AddCityImprovement(cityImprovement);
					}
				}
			}
		}

		// Initialize the city with very few pop.
		float wantedPopulation = this.Empire.GetPropertyValue(SimulationProperties.PopulationAmountContainedBySettler);
		city.SetPropertyBaseValue(SimulationProperties.Population, wantedPopulation);

		city.Refresh(true);
		this.ForceGrowthToCurrentPopulation(city, 0);

		BuildFreePointOfInterestImprovement(city, city.WorldPosition);

		// Refresh the approval status.
		var departmentOfHealth = base.Empire.GetAgency<DepartmentOfHealth>();
		if (departmentOfHealth != null)
		{
			departmentOfHealth.RefreshApprovalStatus();
		}
	}

	/// <summary>
	/// Requires this empire's city with at least 2 population and room to lower the stock to just
	/// under the lower limit, then posts the two sacrifice booster orders, targeting the city when
	/// the booster's target type is City. The boosters are posted during validation, before the
	/// processor runs.
	/// </summary>
	private bool SacrificePopulationPreprocessor(OrderSacrificePopulation order)
	{
		IGameEntity gameEntity = null;
		if (!this.GameEntityRepositoryService.TryGetValue(order.CityGuid, out gameEntity))
		{
			return false;
		}

		if (!(gameEntity is City))
		{
			return false;
		}

		City city = gameEntity as City;
		if (city.Empire != base.Empire)
		{
			return false;
		}

		float population = city.GetPropertyValue(SimulationProperties.Population);
		if (population < 2f)
		{
			return false;
		}

		float growthMin, growthMax;
		var departmentOfTheInterior = city.Empire.GetAgency<DepartmentOfTheInterior>();
		departmentOfTheInterior.GetGrowthLimits(population, out growthMin, out growthMax);
		float growthStock = city.GetPropertyValue(SimulationProperties.CityGrowthStock);
		// One below the lower limit makes ComputeCityPopulation drop one point: stock 60 with
		// lower limit 50 gives -11, leaving 49.
		float neededGrowth = growthMin - growthStock - 1f;
		if (!this.departmentOfTheTreasury.IsTransferOfResourcePossible(city, DepartmentOfTheTreasury.Resources.CityGrowth, ref neededGrowth))
		{
			return false;
		}

		Empire empire = base.Empire as Empire;
		if (empire == null)
		{
			return false;
		}

		var orderBuyoutAndActivateBooster = new OrderBuyoutAndActivateBooster(order.EmpireIndex, "BoosterSacrificePopulation", 0UL);
		if (Booster.GetTargetType("BoosterSacrificePopulation") == BoosterDefinition.TargetType.City)
		{
			orderBuyoutAndActivateBooster.TargetGUID = (ulong)city.GUID;
		}

		empire.PlayerControllers.Server.PostOrder(orderBuyoutAndActivateBooster);

		orderBuyoutAndActivateBooster = new OrderBuyoutAndActivateBooster(order.EmpireIndex, "BoosterSacrificePopulationVariableDuration", 0UL);
		if (Booster.GetTargetType("BoosterSacrificePopulationVariableDuration") == BoosterDefinition.TargetType.City)
		{
			orderBuyoutAndActivateBooster.TargetGUID = (ulong)city.GUID;
		}

		empire.PlayerControllers.Server.PostOrder(orderBuyoutAndActivateBooster);

		return true;
	}

	/// <summary>
	/// Lowers the stock, recomputes population so one point is lost, sets the sacrifice cooldown to
	/// its maximum and notifies listeners.
	/// </summary>
	private IEnumerator SacrificePopulationProcessor(OrderSacrificePopulation order)
	{
		if (order.CityGuid == GameEntityGUID.Zero)
		{
			yield break;
		}

		IGameEntity gameEntity = null;
		if (!this.GameEntityRepositoryService.TryGetValue(order.CityGuid, out gameEntity))
		{
			yield break;
		}

		if (!(gameEntity is City))
		{
			yield break;
		}

		City city = gameEntity as City;

		float population = city.GetPropertyValue(SimulationProperties.Population);

		var departmentOfTheInterior = city.Empire.GetAgency<DepartmentOfTheInterior>();
		float growthMin, growthMax;
		departmentOfTheInterior.GetGrowthLimits(population, out growthMin, out growthMax);
		float growthStock = city.GetPropertyValue(SimulationProperties.CityGrowthStock);
		float neededGrowth = growthMin - growthStock - 1f;

		if (!this.departmentOfTheTreasury.TryTransferResources(city, DepartmentOfTheTreasury.Resources.CityGrowth, neededGrowth))
		{
			yield break;
		}

		departmentOfTheInterior.ComputeCityPopulation(city);

		city.Empire.SetPropertyBaseValue(SimulationProperties.PopulationSacrificeCooldown, city.Empire.GetPropertyValue(SimulationProperties.MaximumPopulationSacrificeCooldown));

		if (PopulationRepartitionChanged != null)
		{
			PopulationRepartitionChanged(this, new PopulationRepartitionEventArgs(city));
		}
	}

	/// <summary>
	/// Checks only that the new owner index lies within the game's empire array.
	/// </summary>
	private bool SwapCityOwnerPreprocessor(OrderSwapCityOwner order)
	{
		Game game = this.GameService.Game as Game;
		if (order.NewOwnerIndex < 0 || order.NewOwnerIndex >= game.Empires.Length)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Only a city in this empire's list is handed over.
	/// </summary>
	private IEnumerator SwapCityOwnerProcessor(OrderSwapCityOwner order)
	{
		City city = this.cities.Find(match => match.GUID == order.CityGuid);
		if (city != null)
		{
			this.SwapCityOwner(city, (this.GameService.Game as Game).Empires[order.NewOwnerIndex] as Empire);
		}

		yield break;
	}

	/// <summary>
	/// The order comes from the besieger: the city belongs to another empire and the army to this
	/// one; starting needs a city with no besieger (-1), stopping needs this empire as the
	/// besieger.
	/// </summary>
	private bool ToggleSiegePreprocessor(OrderToggleSiege order)
	{
		IGameEntity city;
		IGameEntity army;
		if (!this.GameEntityRepositoryService.TryGetValue(order.CityGuid, out city) || !(city is City) || !this.GameEntityRepositoryService.TryGetValue(order.ArmyGuid, out army) || !(army is Army))
		{
			return false;
		}

		return ((City)city).Empire != base.Empire && ((Army)army).Empire == base.Empire && ((City)city).BesiegingEmpireIndex == (order.State ? -1 : base.Empire.Index);
	}

	/// <summary>
	/// The besieger's order: the city's owner starts or lifts the siege.
	/// </summary>
	private IEnumerator ToggleSiegeProcessor(OrderToggleSiege order)
	{
		IGameEntity gameEntity;
		City city = this.GameEntityRepositoryService.TryGetValue(order.CityGuid, out gameEntity) ? gameEntity as City : null;
		if (city == null)
		{
			yield break;
		}

		// StartSiege and StopSiege run on the owner's department, which holds the city.
		DepartmentOfTheInterior owner = city.Empire.GetAgency<DepartmentOfTheInterior>();
		if (order.State)
		{
			owner.StartSiege(city, base.Empire as Empire);
		}
		else
		{
			owner.StopSiege(city);
		}
	}

	/// <summary>
	/// Replaces any previous besieger's status, records the new besieger, adds the siege
	/// descriptor, marks besieging and defending armies, refreshes separations and line of sight,
	/// and rescales the growth stock if the siege changed population.
	/// </summary>
	public void StartSiege(City city, Empire besiegingEmpire)
	{
		if (city.BesiegingEmpire != null)
		{
			this.UpdateBesiegerStatus(city, city.BesiegingEmpire, true);
		}
		city.BesiegingEmpireIndex = besiegingEmpire.Index;

		// Population is read before the siege descriptor goes on, so VerifyOverallPopulation can
		// carry growth progress to the new value.
		float originalPopulation = city.GetPropertyValue(SimulationProperties.Population);

		//update the Cities motility
		var descriptor = SimulationDescriptorDatabase.GetValue("CityStatusSiege");
		if (descriptor != null)
		{
			city.AddDescriptor(descriptor, false);
		}

		this.UpdateBesiegerStatus(city, city.BesiegingEmpire, false);
		this.UpdateDefenderStatus(city, city.Empire, false);
		this.CitySiegeUpdate(city);

		this.VerifyOverallPopulation(city, originalPopulation);
	}

	/// <summary>
	/// Undoes StartSiege; the statuses are removed using the current besieger before the index is
	/// reset to -1.
	/// </summary>
	public void StopSiege(City city)
	{
		float originalPopulation = city.GetPropertyValue(SimulationProperties.Population);

		this.UpdateBesiegerStatus(city, city.BesiegingEmpire, true);
		this.UpdateDefenderStatus(city, city.Empire, true);

		// Remove the descriptor by name.
		city.RemoveDescriptorByName("CityStatusSiege");

		city.BesiegingEmpireIndex = -1;

		this.CitySiegeUpdate(city);

		this.VerifyOverallPopulation(city, originalPopulation);
	}

	/// <summary>
	/// Turn end under siege: besieging armies on exploitation districts add up their defense loss,
	/// defense points absorb it down to 0, and the excess becomes garrison health loss through the
	/// city's ratio; defense 10 and loss 12 leave 0 defense and 2 excess. Without a siege, defense
	/// recovers by its per-turn amount up to the maximum.
	/// </summary>
	public void UpdateSiegeAtEndTurn(City city)
	{
		if (city.BesiegingEmpire != null)  //Loss of defensive point  
		{
			float cityDefenseLossPerTurn = 0f;

			DepartmentOfDefense besiegerDefense = city.BesiegingEmpire.GetAgency<DepartmentOfDefense>();
			for (int count = 0; count < besiegerDefense.Armies.Count; count++)
			{
				Army army = besiegerDefense.Armies[count];
				if (!city.Districts.Any(match => match.Type == DistrictType.Exploitation && match.WorldPosition == army.WorldPosition))
				{
					continue;
				}

				cityDefenseLossPerTurn += army.GetPropertyValue(SimulationProperties.CityDefensePointLossPerTurn);
			}

			float cityDefensePoint = city.GetPropertyValue(SimulationProperties.CityDefensePoint);
			if (cityDefensePoint > 0f)
			{
				float cityDefensePointDifference = cityDefensePoint - cityDefenseLossPerTurn;
				cityDefensePoint = Mathf.Max(0f, cityDefensePointDifference);
				city.SetPropertyBaseValue(SimulationProperties.CityDefensePoint, cityDefensePoint);

				if (cityDefensePointDifference < 0f)
				{
					cityDefenseLossPerTurn = -cityDefensePointDifference;
				}
				else
				{
					cityDefenseLossPerTurn = 0f;
				}
			}

			if (cityDefenseLossPerTurn > 0f)
			{
				float lossOfHealthInGarrison = cityDefenseLossPerTurn * city.GetPropertyValue(SimulationProperties.CityDefensePointLossToHealthLossRatio);

				foreach (Unit unit in city.Units)
				{
					float health = unit.GetPropertyValue(SimulationProperties.Health);
					health -= lossOfHealthInGarrison;
					unit.SetPropertyBaseValue(SimulationProperties.Health, health);
				}

				// Clean the garrison.
				besiegerDefense = base.Empire.GetAgency<DepartmentOfDefense>();
				besiegerDefense.UpdateLifeAfterEncounter(city);
				besiegerDefense.CleanGarrisonAfterEncounter(city);
			}
		}
		else  //Restore defensive point
		{
			float cityMaximumDefensePoint = city.GetPropertyValue(SimulationProperties.MaximumCityDefensePoint);
			float cityDefensePoint = city.GetPropertyValue(SimulationProperties.CityDefensePoint);

			if (cityMaximumDefensePoint > cityDefensePoint)
			{
				cityDefensePoint += city.GetPropertyValue(SimulationProperties.CityDefensePointRecoveryPerTurn);
				cityDefensePoint = Mathf.Min(cityMaximumDefensePoint, cityDefensePoint);
				city.SetPropertyBaseValue(SimulationProperties.CityDefensePoint, cityDefensePoint);
			}
		}
	}

	/// <summary>
	/// Refreshes what the siege state changes: separations of exploitation districts (their open
	/// edges switch between Fence and OutsideSiege), line of sight of those districts and of
	/// improved points of interest, and a siege update event.
	/// </summary>
	private void CitySiegeUpdate(City city)
	{
		for (int index = 0; index < city.Districts.Count; index++)
		{
			if (city.Districts[index].Type == DistrictType.Exploitation)
			{
				city.Districts[index].LineOfSightDirty = true;
				this.UpdateDistrictSeparations(city, city.Districts[index]);
			}
		}

		for (int index = 0; index < city.Region.PointOfInterests.Length; index++)
		{
			if (city.Region.PointOfInterests[index].PointOfInterestImprovement != null)
			{
				city.Region.PointOfInterests[index].LineOfSightDirty = true;
			}
		}

		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			EventCitySiegeUpdate eventCitySiegeUpdate = new EventCitySiegeUpdate(city.Empire, city);
			eventService.Notify(eventCitySiegeUpdate);
		}
	}

	/// <summary>
	/// Hands a city to another empire: ends any siege, removes the city from this empire with its
	/// minor faction binding and queue, kills its standard units and unassigns its hero. The
	/// receiver then adds it, binds its minor faction, updates point-of-interest improvements and
	/// gives it a queue. Visibility of both empires is recomputed before the owner change is
	/// announced.
	/// </summary>
	public void SwapCityOwner(City city, Empire empireWhichReceives)
	{
		// the first thing to do is to stop the siege
		if (city.BesiegingEmpire != null)
		{
			this.StopSiege(city);
		}

		// Read before RemoveCity clears city.Region.
		MinorEmpire minor = city.Region.MinorEmpire;
		RemoveCity(city);
		UnbindMinorEmpireToCity(city, minor);

		DepartmentOfIndustry departmentOfIndustry = base.Empire.GetAgency<DepartmentOfIndustry>();
		if (departmentOfIndustry != null)
		{
			departmentOfIndustry.RemoveQueueFrom<City>(city);
		}

		// kill city defender
		if (city.StandardUnits.Count > 0)
		{
			while (city.StandardUnits.Count > 0)
			{
				Unit unit = city.StandardUnits[0];
				city.RemoveUnit(unit);

				GameEntityRepositoryService.Unregister(unit);

				unit.Dispose();
			}
		}

		// remove the possible hero
		if (city.Hero != null)
		{
			var education = base.Empire.GetAgency<DepartmentOfEducation>();

			education.UnassignHero(city.Hero);
		}

		// Get the DepartmentOfTheInterior to change owner.
		DepartmentOfTheInterior departmentOfTheInterior = empireWhichReceives.GetAgency<DepartmentOfTheInterior>();

		// notify the departments of interior and change the owner.
		departmentOfTheInterior.AddCity(city);
		departmentOfTheInterior.BindMinorFactionToCity(city, city.Region.MinorEmpire);

		// update points of interest improvements
		departmentOfTheInterior.UpdatePointOfInterestImprovement(city);

		// Give the city to the new player
		DepartmentOfIndustry industry = empireWhichReceives.GetAgency<DepartmentOfIndustry>();
		if (industry != null)
		{
			industry.AddQueueTo<City>(city);
		}

		// Recompute the visibility
		this.VisibilityService.NotifyVisibilityHasChanged(base.Empire as Empire);
		this.VisibilityService.NotifyVisibilityHasChanged(empireWhichReceives);

		city.NotifyCityOwnerChange();
		this.EventService.Notify(new EventSwapCity(base.Empire, city, base.Empire.Index, empireWhichReceives.Index));
	}

	/// <summary>
	/// The siege holds while a besieging army stands on one of the city's districts inside the
	/// city's region; with none, this returns true.
	/// </summary>
	public bool NeedToStopSiege(City city)
	{
		if (city.BesiegingEmpire == null)
		{
			return false;
		}

		// if the city is not on the same region as one of the enemy's army, remove the siege
		bool needToStopSiege = true;
		Region region = null;
		var besiegerDefense = city.BesiegingEmpire.GetAgency<DepartmentOfDefense>();
		for (int index = 0; index < besiegerDefense.Armies.Count; index++)
		{
			region = this.WorldPositionningService.GetRegion(besiegerDefense.Armies[index].WorldPosition);
			if (city.Region == region && city.Districts.Any(match => match.WorldPosition == besiegerDefense.Armies[index].WorldPosition))
			{
				needToStopSiege = false;
				break;
			}
		}

		return needToStopSiege;
	}

	/// <summary>
	/// Respecializes first, then rescales the growth stock from the old population to the one now
	/// computed.
	/// </summary>
	private void VerifyOverallPopulation(City city, float oldPopulation)
	{
		this.VerifyOverallPopulation(city);

		// update growth
		float newPopulation = city.GetPropertyValue(SimulationProperties.Population);
		this.VerifyOverallPopulation(city, oldPopulation, newPopulation);
	}

	/// <summary>
	/// Keeps the fraction of progress between growth limits when population changes. Old population
	/// 3 with limits 30 and 50 and stock 40 is half way; at 4 with limits 50 and 80 the required
	/// stock is 65, so 25 is added. The city is refreshed in both cases.
	/// </summary>
	private void VerifyOverallPopulation(City city, float oldPopulation, float newPopulation)
	{
		//if the old population is different from the new one

		if (oldPopulation != newPopulation)
		{
			//get the old value of the city growth stock
			float oldCityGrowthStock;
			departmentOfTheTreasury.TryGetResourceStockValue(city, DepartmentOfTheTreasury.Resources.CityGrowth, out oldCityGrowthStock, false);

			//compute the previous limits to reach the next population level
			float previousPopulationMin;
			float previousPopulationMax;
			this.GetGrowthLimits(oldPopulation, out previousPopulationMin, out previousPopulationMax);

			//percentage of the previous population
			float cityGrowthStockPercentage = (oldCityGrowthStock - previousPopulationMin) / (previousPopulationMax - previousPopulationMin);

			//compute the new limits
			float newPopulationMin;
			float newPopulationMax;
			this.GetGrowthLimits(newPopulation, out newPopulationMin, out newPopulationMax);

			//compute the city growth stock the city requires
			float cityGrowthStockTheCityRequiers = newPopulationMin + cityGrowthStockPercentage * (newPopulationMax - newPopulationMin);

			float addToCityGrowthStock = cityGrowthStockTheCityRequiers - oldCityGrowthStock;
			departmentOfTheTreasury.TryTransferResources(city, DepartmentOfTheTreasury.Resources.CityGrowth, addToCityGrowthStock);
		}

		// we never modify anything here (isnt a big deal) but we need to refresh the city, because ui need this.
		city.Refresh(false);
	}
}
