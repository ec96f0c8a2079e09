using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

/// <summary>
/// The atlas of regions for the AI: how much of a region an empire has explored (its share of the region's tiles in
/// the empire's exploration map), who holds its city, whether its villages are pacified, its neighbours (its borders)
/// and the regions an empire reaches over land from its cities and armies. A region's AI parameters are the mean
/// yields of its tiles as exploitation districts (named as the world position scores), made once.
/// </summary>
public class WorldAtlasAIHelper : AIHelper, IWorldAtlasAIHelper
{
	private readonly Dictionary<Region, IAIParameter[]> regionParameters = new Dictionary<Region, IAIParameter[]>();

	private readonly Dictionary<Region, float[]> colonizationPreferences = new Dictionary<Region, float[]>();

	private IWorldPositionningService worldPositionningService;

	private IVisibilityService visibilityService;

	public override IEnumerator Initialize(IServiceContainer serviceContainer, Game game)
	{
		yield return base.Initialize(serviceContainer, game);
		this.worldPositionningService = game.Services.GetService<IWorldPositionningService>();
		this.visibilityService = game.Services.GetService<IVisibilityService>();
		serviceContainer.AddService<IWorldAtlasAIHelper>(this);
	}

	public override void Release()
	{
		this.regionParameters.Clear();
		this.colonizationPreferences.Clear();
		this.worldPositionningService = null;
		this.visibilityService = null;
		base.Release();
	}

	public bool TryGetAIParameters(Region element, out IAIParameter[] aiParameters)
	{
		if (!this.regionParameters.TryGetValue(element, out aiParameters))
		{
			WorldPositionEvaluationAIHelper evaluation = (WorldPositionEvaluationAIHelper)this.ServiceContainer.GetService<IWorldPositionEvaluationAIHelper>();
			SimulationObject cityProxy = WorldPositionEvaluationAIHelper.CreateCityProxy("WorldAtlasAIHelper.CityProxy");
			WorldPositionScore sum = null;
			for (int index = 0; index < element.WorldPositions.Length; index++)
			{
				WorldPositionScore score = evaluation.ScoreTile(null, cityProxy, element.WorldPositions[index]);
				if (sum == null)
				{
					sum = score;
				}
				else
				{
					sum.Add(score);
				}
			}
			cityProxy.Dispose();
			aiParameters = (sum == null) ? new IAIParameter[0] : Array.ConvertAll(sum.Scores, (AIParameterDefinition score) => (IAIParameter)new AIParameterDefinition { Name = score.Name, Value = score.Value / element.WorldPositions.Length });
			this.regionParameters.Add(element, aiParameters);
		}
		return true;
	}

	public bool TryGetAIPrerequisites(Region element, out Prerequisite[] aiPrerequisites)
	{
		aiPrerequisites = null;
		return false;
	}

	public void ComputeListOfUnknownPositionInRegion(Empire empire, Region region, out List<WorldPosition> listOfUnknowPosition)
	{
		listOfUnknowPosition = new List<WorldPosition>(Array.FindAll(region.WorldPositions, (WorldPosition position) => !this.visibilityService.IsWorldPositionExploredFor(position, empire)));
	}

	public void ComputeListOfKnownPositionInRegion(Empire empire, Region region, out List<WorldPosition> listOfKnownPosition)
	{
		listOfKnownPosition = new List<WorldPosition>(Array.FindAll(region.WorldPositions, (WorldPosition position) => this.visibilityService.IsWorldPositionExploredFor(position, empire)));
	}

	/// <summary>
	/// The land regions reachable over borders from the regions of the empire's cities and armies (those included),
	/// that match.
	/// </summary>
	public void ComputeConnectedRegion(Empire empire, out List<int> connectedRegions, Func<Region, bool> match = null)
	{
		List<int> reached = new List<int>();
		foreach (City city in empire.GetAgency<DepartmentOfTheInterior>().Cities)
		{
			reached.Add(city.Region.Index);
		}
		foreach (Army army in empire.GetAgency<DepartmentOfDefense>().Armies)
		{
			int regionIndex = this.worldPositionningService.GetRegionIndex(army.WorldPosition);
			if (!reached.Contains(regionIndex))
			{
				reached.Add(regionIndex);
			}
		}
		for (int index = 0; index < reached.Count; index++)
		{
			List<int> neighbours;
			this.ComputeNeighbourRegions(reached[index], out neighbours);
			reached.AddRange(neighbours.FindAll((int neighbour) => !reached.Contains(neighbour) && !this.worldPositionningService.World.Regions[neighbour].IsOcean));
		}
		connectedRegions = reached.FindAll((int regionIndex) => match == null || match(this.worldPositionningService.World.Regions[regionIndex]));
	}

	public void ComputeNeighbourRegions(Region region, out List<Region> neighbourRegions)
	{
		List<int> neighbours;
		this.ComputeNeighbourRegions(region.Index, out neighbours);
		neighbourRegions = neighbours.ConvertAll((int regionIndex) => this.worldPositionningService.World.Regions[regionIndex]);
	}

	public void ComputeNeighbourRegions(int regionIndex, out List<int> neighbourRegions)
	{
		neighbourRegions = new List<int>();
		Region.Border[] borders = this.worldPositionningService.World.Regions[regionIndex].Borders;
		for (int index = 0; borders != null && index < borders.Length; index++)
		{
			if (!neighbourRegions.Contains(borders[index].NeighbourRegionIndex))
			{
				neighbourRegions.Add(borders[index].NeighbourRegionIndex);
			}
		}
	}

	/// <summary>
	/// The connected land regions that no one has colonized.
	/// </summary>
	public void ComputeRegionCandidateToColonization(Empire empire, out List<int> listOfRegionToPacify)
	{
		this.ComputeConnectedRegion(empire, out listOfRegionToPacify, (Region region) => !region.IsWasteland && !this.IsRegionColonizedBySomeone(region));
	}

	public float GetRegionExplorationRatio(Empire empire, Region region)
	{
		if (region.WorldPositions == null || region.WorldPositions.Length == 0)
		{
			return 0f;
		}
		List<WorldPosition> known;
		this.ComputeListOfKnownPositionInRegion(empire, region, out known);
		return (float)known.Count / region.WorldPositions.Length;
	}

	public bool IsRegionExplored(Empire empire, Region region, float explorationRatioToReach)
	{
		return this.GetRegionExplorationRatio(empire, region) >= explorationRatioToReach;
	}

	public bool IsRegionExploredBySomeone(Region region, float explorationRatioToReach)
	{
		return Array.Exists(this.Game.Empires, (Empire empire) => empire is MajorEmpire && this.IsRegionExplored(empire, region, explorationRatioToReach));
	}

	public bool IsRegionColonized(Empire empire, Region region)
	{
		return region.City != null && region.City.Empire == empire;
	}

	public bool IsRegionColonizedBySomeone(Region region)
	{
		return region.City != null;
	}

	/// <summary>
	/// A region is pacified when it has no minor empire or every village of its minor empire is pacified.
	/// </summary>
	public bool IsRegionPacified(Empire empire, Region region)
	{
		return region.MinorEmpire == null || region.MinorEmpire.GetAgency<BarbarianCouncil>().HasAllVillagesBeenPacified;
	}

	/// <summary>
	/// The biome of most of the region's tiles.
	/// </summary>
	public StaticString GetRegionBiome(Region region)
	{
		Dictionary<byte, int> counts = new Dictionary<byte, int>();
		byte biome = 0;
		int most = 0;
		for (int index = 0; index < region.WorldPositions.Length; index++)
		{
			byte type = this.worldPositionningService.GetBiomeType(region.WorldPositions[index]);
			int count;
			counts.TryGetValue(type, out count);
			counts[type] = ++count;
			if (count > most)
			{
				most = count;
				biome = type;
			}
		}
		return (region.WorldPositions.Length == 0) ? StaticString.Empty : this.worldPositionningService.GetBiomeTypeMappingName(biome);
	}

	public void RefreshColonizationPreference(Empire empire, Region region, float preference)
	{
		float[] preferences;
		if (!this.colonizationPreferences.TryGetValue(region, out preferences))
		{
			preferences = new float[this.Game.Empires.Length];
			this.colonizationPreferences.Add(region, preferences);
		}
		preferences[empire.Index] = preference;
	}

	public bool TryGetRandomPositionInRegion(Region region, out WorldPosition positionTarget)
	{
		positionTarget = WorldPosition.Invalid;
		if (region.WorldPositions == null || region.WorldPositions.Length == 0)
		{
			return false;
		}
		positionTarget = region.WorldPositions[UnityEngine.Random.Range(0, region.WorldPositions.Length)];
		return true;
	}

	/// <summary>
	/// The connected land regions the empire has not explored to the ratio.
	/// </summary>
	public bool TryGetUnknownRegion(Empire empire, float explorationRatioToReach, out List<int> listOfRegionUnknown)
	{
		this.ComputeConnectedRegion(empire, out listOfRegionUnknown, (Region region) => !this.IsRegionExplored(empire, region, explorationRatioToReach));
		return listOfRegionUnknown.Count > 0;
	}

	/// <summary>
	/// The connected land regions the empire has explored to the ratio and no one has colonized.
	/// </summary>
	public bool TryGetUncolonizedRegion(Empire empire, float explorationRatioToReach, out List<int> listOfRegionUncolonized)
	{
		this.ComputeConnectedRegion(empire, out listOfRegionUncolonized, (Region region) => !region.IsWasteland && !this.IsRegionColonizedBySomeone(region) && this.IsRegionExplored(empire, region, explorationRatioToReach));
		return listOfRegionUncolonized.Count > 0;
	}
}
