using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

/// <summary>
/// Scores world positions for the AI: a tile's yield is that of an exploitation district on it (its terrain, biome,
/// anomaly, river and point of interest descriptors) under a city proxy of the empire (the ClassCity descriptor, a
/// child of the empire, so empire-wide bonuses count); a city site scores its center and the neighbours of its region
/// that become its districts, an extension site itself and its free neighbours. The scores are named after the
/// yields the world position evaluator reads (DistrictFood, DistrictIndustry, DistrictDust, DistrictScience,
/// DistrictCityPoint) and are the AI parameters of a WorldPositionScore.
/// </summary>
public class WorldPositionEvaluationAIHelper : AIHelper, IWorldPositionEvaluationAIHelper
{
	private readonly Dictionary<Empire, SimulationObject> cityProxies = new Dictionary<Empire, SimulationObject>();

	private SimulationObject districtProxy;

	private StaticString[] resourceNames;

	private IWorldPositionningService worldPositionningService;

	public override IEnumerator Initialize(IServiceContainer serviceContainer, Game game)
	{
		yield return base.Initialize(serviceContainer, game);
		this.worldPositionningService = game.Services.GetService<IWorldPositionningService>();
		this.resourceNames = game.Services.GetService<IWorldPositionSimulationEvaluatorService>().GetWorldPositionResourceNames();
		this.districtProxy = new SimulationObject("WorldPositionEvaluationAIHelper.DistrictProxy");
		serviceContainer.AddService<IWorldPositionEvaluationAIHelper>(this);
	}

	public override void Release()
	{
		foreach (SimulationObject cityProxy in this.cityProxies.Values)
		{
			cityProxy.Dispose();
		}
		this.cityProxies.Clear();
		if (this.districtProxy != null)
		{
			this.districtProxy.Dispose();
			this.districtProxy = null;
		}
		this.worldPositionningService = null;
		base.Release();
	}

	public bool TryGetAIParameters(WorldPositionScore element, out IAIParameter[] aiParameters)
	{
		aiParameters = element.Scores;
		return aiParameters != null;
	}

	public bool TryGetAIPrerequisites(WorldPositionScore element, out Prerequisite[] aiPrerequisites)
	{
		aiPrerequisites = null;
		return false;
	}

	/// <summary>
	/// The mean row and column of the positions; Invalid for none.
	/// </summary>
	public void ComputeBarycenter(WorldPosition[] listOfPosition, out WorldPosition barycenter)
	{
		barycenter = WorldPosition.Invalid;
		if (listOfPosition != null && listOfPosition.Length > 0)
		{
			int rows = 0;
			int columns = 0;
			for (int index = 0; index < listOfPosition.Length; index++)
			{
				rows += listOfPosition[index].Row;
				columns += listOfPosition[index].Column;
			}
			barycenter = new WorldPosition(rows / listOfPosition.Length, columns / listOfPosition.Length);
		}
	}

	public void ComputeFarestPositionInList(WorldPosition[] listOfPosition, WorldPosition origin, out WorldPosition final)
	{
		final = this.FindByDistance(listOfPosition, origin, 1);
	}

	public void ComputeClosestPositionInList(WorldPosition[] listOfPosition, WorldPosition origin, out WorldPosition final)
	{
		final = this.FindByDistance(listOfPosition, origin, -1);
	}

	/// <summary>
	/// The empire's city proxy (made once): what a city of the empire would be before any building.
	/// </summary>
	public SimulationObject GetEmpireCityProxy(Empire empire)
	{
		SimulationObject cityProxy;
		if (!this.cityProxies.TryGetValue(empire, out cityProxy))
		{
			cityProxy = WorldPositionEvaluationAIHelper.CreateCityProxy("WorldPositionEvaluationAIHelper.CityProxy" + empire.Index);
			empire.SimulationObject.AddChild(cityProxy);
			this.cityProxies.Add(empire, cityProxy);
		}
		return cityProxy;
	}

	/// <summary>
	/// Scores the positions where the empire may found a city (constructible for a city center, in a region without
	/// a city): the yields of the center and of its neighbours in the same region that are exploitable.
	/// </summary>
	public WorldPositionScore[] GetWorldPositionColonizationScore(Empire empire, WorldPosition[] listOfPositionCandidate)
	{
		List<WorldPositionScore> scores = new List<WorldPositionScore>();
		SimulationObject cityProxy = this.GetEmpireCityProxy(empire);
		for (int index = 0; index < listOfPositionCandidate.Length; index++)
		{
			WorldPosition center = listOfPositionCandidate[index];
			Region region = this.worldPositionningService.GetRegion(center);
			if (region.City != null || !this.worldPositionningService.IsConstructible(center, WorldPositionning.PreventsDistrictTypeCenterConstruction, empire.Bits))
			{
				continue;
			}
			WorldPositionScore score = this.ScoreTile(empire, cityProxy, center);
			for (int direction = 0; direction < 6; direction++)
			{
				WorldPosition neighbour = this.worldPositionningService.GetNeighbourTile(center, (WorldOrientation)direction, 1);
				if (neighbour.IsValid && this.worldPositionningService.GetRegionIndex(neighbour) == region.Index && this.worldPositionningService.IsExploitable(neighbour, 0))
				{
					score.Add(this.ScoreTile(empire, cityProxy, neighbour));
					score.DistrictNeighbourgNumber++;
				}
			}
			scores.Add(score);
		}
		return scores.ToArray();
	}

	/// <summary>
	/// Scores the tiles where the city may extend (next to one of its districts, in its region, free and
	/// constructible): the yields of the tile and of its free exploitable neighbours in the region;
	/// DistrictNeighbourgNumber counts the city's districts around it.
	/// </summary>
	public WorldPositionScore[] GetWorldPositionExpansionScore(Empire empire, City city)
	{
		List<WorldPositionScore> scores = new List<WorldPositionScore>();
		List<WorldPosition> done = new List<WorldPosition>();
		SimulationObject cityProxy = this.GetEmpireCityProxy(empire);
		for (int districtIndex = 0; districtIndex < city.Districts.Count; districtIndex++)
		{
			for (int direction = 0; direction < 6; direction++)
			{
				WorldPosition candidate = this.worldPositionningService.GetNeighbourTile(city.Districts[districtIndex].WorldPosition, (WorldOrientation)direction, 1);
				if (!candidate.IsValid || done.Contains(candidate) || this.worldPositionningService.GetDistrict(candidate) != null || this.worldPositionningService.GetRegion(candidate) != city.Region || !this.worldPositionningService.IsConstructible(candidate, empire.Bits))
				{
					continue;
				}
				done.Add(candidate);
				WorldPositionScore score = this.ScoreTile(empire, cityProxy, candidate);
				for (int around = 0; around < 6; around++)
				{
					WorldPosition neighbour = this.worldPositionningService.GetNeighbourTile(candidate, (WorldOrientation)around, 1);
					if (!neighbour.IsValid || this.worldPositionningService.GetRegion(neighbour) != city.Region)
					{
						continue;
					}
					if (this.worldPositionningService.GetDistrict(neighbour) != null)
					{
						score.DistrictNeighbourgNumber++;
					}
					else if (this.worldPositionningService.IsExploitable(neighbour, 0))
					{
						score.Add(this.ScoreTile(empire, cityProxy, neighbour));
					}
				}
				scores.Add(score);
			}
		}
		return scores.ToArray();
	}

	public bool IsPositionInRange(WorldPosition origin, WorldPosition destination, int range)
	{
		return this.worldPositionningService.GetDistance(origin, destination) <= range;
	}

	/// <summary>
	/// A city proxy that nothing holds: the ClassCity descriptor, passing modifiers to its district proxy.
	/// </summary>
	internal static SimulationObject CreateCityProxy(string name)
	{
		SimulationObject cityProxy = new SimulationObject(name);
		cityProxy.ModifierForward = Cyrotor.Path.ModifierForwardType.TargetAndChildren;
		cityProxy.AddDescriptor(Databases.GetDatabase<SimulationDescriptor>(false).GetValue("ClassCity"));
		return cityProxy;
	}

	/// <summary>
	/// The yields of an exploitation district at the position under the city proxy; without an empire, its points of
	/// interest (which an empire may not see yet) do not count.
	/// </summary>
	internal WorldPositionScore ScoreTile(Empire empire, SimulationObject cityProxy, WorldPosition position)
	{
		this.districtProxy.RemoveAllDescriptors();
		if (empire != null)
		{
			DepartmentOfTheInterior.ApplyDistrictProxyDescriptors(empire, this.districtProxy, position, DistrictType.Exploitation);
		}
		else
		{
			IWorldPositionningService service = this.worldPositionningService;
			DepartmentOfTheInterior.ApplyDistrictDescriptors(this.districtProxy, DistrictType.Exploitation, service.GetTerrainTypeMappingName(service.GetTerrainType(position)), service.GetBiomeTypeMappingName(service.GetBiomeType(position)), service.GetAnomalyTypeMappingName(service.GetAnomalyType(position)), service.GetRiverTypeMappingName(service.GetRiverId(position)));
		}
		cityProxy.AddChild(this.districtProxy);
		this.districtProxy.Refresh(true);
		WorldPositionScore score = new WorldPositionScore(position, this.resourceNames);
		for (int index = 0; index < this.resourceNames.Length; index++)
		{
			score.Scores[index].Value = this.districtProxy.GetPropertyValue(this.resourceNames[index]);
		}
		cityProxy.RemoveChild(this.districtProxy);
		return score;
	}

	/// <summary>
	/// The position farthest from the origin (sign 1) or closest to it (sign -1); Invalid for none.
	/// </summary>
	private WorldPosition FindByDistance(WorldPosition[] listOfPosition, WorldPosition origin, int sign)
	{
		WorldPosition found = WorldPosition.Invalid;
		int best = int.MinValue;
		for (int index = 0; listOfPosition != null && index < listOfPosition.Length; index++)
		{
			int distance = sign * this.worldPositionningService.GetDistance(origin, listOfPosition[index]);
			if (distance > best)
			{
				best = distance;
				found = listOfPosition[index];
			}
		}
		return found;
	}
}
