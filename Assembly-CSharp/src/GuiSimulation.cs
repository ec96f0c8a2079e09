/*
 * Shared GUI helper, created lazily, that filters a region's points of interest down to resource
 * deposits and holds five comma-joined tooltip strings of simulation property names. The Instance
 * getter builds the object and runs Init on first access; Clear and FilterRegionResources depend
 * on the list Init allocates. The filter reuses that single list on every call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using Cyrotor;

public class GuiSimulation : object  {
	
	// Fields
	private static GuiSimulation instance;
	private List<PointOfInterest> filteredPOI;
	private string pointOfInterestType;
	
	// Constructors
	public GuiSimulation ()
	{
	}
	
	// Properties
	public static GuiSimulation Instance {
		get {
			if (instance == null) {
				instance = new GuiSimulation ();
				// Init must run here, since the public constructor leaves filteredPOI null.
				instance.Init ();
			}
			return instance;
		}
		private set {
		}
	}
	
	public string[] FIMSTooltipTotal { get; set; }
	
	// Methods
	public void Clear ()
	{
		this.filteredPOI.Clear ();
	}
	
	public ReadOnlyCollection<PointOfInterest> FilterRegionResources (Region region)
	{
		this.filteredPOI.Clear ();
		PointOfInterest[] pointOfInterests = region.PointOfInterests;
		for (int i = 0; i < pointOfInterests.Length; i++) {
			// A point of interest whose definition has no "Type" entry fails TryGetValue and is
			// skipped.
			if (pointOfInterests [i].PointOfInterestDefinition.TryGetValue ((StaticString)"Type", out this.pointOfInterestType) && this.pointOfInterestType == "ResourceDeposit") {
				this.filteredPOI.Add (pointOfInterests [i]);
			}
		}
		// The view wraps the shared list, so a later Clear or filter call changes what earlier
		// callers see.
		return this.filteredPOI.AsReadOnly ();
	}
	
	private void Init ()
	{
		this.filteredPOI = new List<PointOfInterest> ();
		this.FIMSTooltipTotal = new string[5];
		// Entries 0 to 3 each join five property names and prefix the last with "!".
		this.FIMSTooltipTotal [0] = string.Format ("{0},{1},{2},{3},!{4}", new object[] {
			SimulationProperties.WorkedFood,
			SimulationProperties.CityFood,
			SimulationProperties.CityGrowth,
			SimulationProperties.NetCityGrowth,
			SimulationProperties.CityGrowthUpkeep
		});
		this.FIMSTooltipTotal [1] = string.Format ("{0},{1},{2},{3},!{4}", new object[] {
			SimulationProperties.WorkedIndustry,
			SimulationProperties.CityIndustry,
			SimulationProperties.CityProduction,
			SimulationProperties.NetCityProduction,
			SimulationProperties.CityProductionUpkeep
		});
		this.FIMSTooltipTotal [2] = string.Format ("{0},{1},{2},{3},!{4}", new object[] {
			SimulationProperties.WorkedScience,
			SimulationProperties.CityScience,
			SimulationProperties.CityResearch,
			SimulationProperties.NetCityResearch,
			SimulationProperties.CityResearchUpkeep
		});
		this.FIMSTooltipTotal [3] = string.Format ("{0},{1},{2},{3},!{4}", new object[] {
			SimulationProperties.WorkedDust,
			SimulationProperties.CityDust,
			SimulationProperties.CityMoney,
			SimulationProperties.NetCityMoney,
			SimulationProperties.TotalCityMoneyUpkeep
		});
		// This last entry joins only four names and has no "!" item.
		this.FIMSTooltipTotal [4] = string.Format ("{0},{1},{2},{3}", new object[] {
			SimulationProperties.WorkedCityPoint,
			SimulationProperties.CityCityPoint,
			SimulationProperties.CityEmpirePoint,
			SimulationProperties.NetCityEmpirePoint
		});
	}
}
