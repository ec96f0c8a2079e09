using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;

/// <summary>
/// What the AI knows of the others: the military power (the MilitaryPower property) of the armies and cities of
/// other empires in a region, the regions to explore, colonize, pacify or scout, the cities to attack, the army
/// patterns its missions ask for, and its beliefs. It sees what its exploration map shows (an enemy city once its
/// tile is explored, an army while its tile is visible); the _CHEAT list sees everything.
/// </summary>
public class IntelligenceAIHelper : AIHelper, IIntelligenceAIHelper
{
	private readonly Dictionary<int, Dictionary<GameEntityGUID, AIBelief>> beliefs = new Dictionary<int, Dictionary<GameEntityGUID, AIBelief>>();

	private IWorldPositionningService worldPositionningService;

	private IVisibilityService visibilityService;

	private IWorldAtlasAIHelper worldAtlas;

	public override IEnumerator Initialize(IServiceContainer serviceContainer, Game game)
	{
		yield return base.Initialize(serviceContainer, game);
		this.worldPositionningService = game.Services.GetService<IWorldPositionningService>();
		this.visibilityService = game.Services.GetService<IVisibilityService>();
		serviceContainer.AddService<IIntelligenceAIHelper>(this);
	}

	public override void Release()
	{
		this.beliefs.Clear();
		this.worldPositionningService = null;
		this.visibilityService = null;
		this.worldAtlas = null;
		base.Release();
	}

	private IWorldAtlasAIHelper WorldAtlas
	{
		get
		{
			return this.worldAtlas ?? (this.worldAtlas = this.ServiceContainer.GetService<IWorldAtlasAIHelper>());
		}
	}

	private Empire[] Empires
	{
		get
		{
			return this.Game.Empires;
		}
	}

	public float EvaluateMinorFactionMaxArmyPowerInArea(Empire empire, Region region)
	{
		return this.EvaluateMaxArmyPower(empire, region.Index, (Empire other) => other is MinorEmpire);
	}

	/// <summary>
	/// The strongest visible army of another empire in the region.
	/// </summary>
	public float EvaluateMaxMilitaryPowerOfRegion(Empire empire, int region)
	{
		return this.EvaluateMaxArmyPower(empire, region, (Empire other) => other != empire);
	}

	/// <summary>
	/// The city's own military power and that of its empire's armies in its region.
	/// </summary>
	public float EvaluateArmyPowerOfCity(Empire empire, City city)
	{
		float power = city.GetPropertyValue(SimulationProperties.MilitaryPower);
		foreach (Army army in city.Empire.GetAgency<DepartmentOfDefense>().Armies)
		{
			if (this.worldPositionningService.GetRegion(army.WorldPosition) == city.Region)
			{
				power += army.GetPropertyValue(SimulationProperties.MilitaryPower);
			}
		}
		return power;
	}

	/// <summary>
	/// The army a mission asks for: its power, the turns it may wait and its unit slots; given unit patterns make it
	/// a specific pattern.
	/// </summary>
	public ArmyPattern GenerateArmyPattern(float minArmyPower, int timeInTurn, int maxUnitSlot, List<UnitPattern> unitPatternList = null)
	{
		ArmyPattern armyPattern = new ArmyPattern { Power = minArmyPower, AvailabilityTime = timeInTurn, MaximumUnitSlot = Math.Max(1, maxUnitSlot) };
		if (unitPatternList != null)
		{
			armyPattern.IsSpecificUnitPattern = true;
			armyPattern.UnitPatternList.AddRange(unitPatternList);
		}
		return armyPattern;
	}

	public bool IsRemainingRegionToScout(Empire empire, Empire enemy)
	{
		List<Region> regions;
		return this.TryGetListOfRegionToScout(empire, enemy, 1f, out regions);
	}

	/// <summary>
	/// Raises the pattern's power to that of the other empires' armies next to the besieged city of the empire.
	/// </summary>
	public void FillArmyPattern(int empireIndex, ArmyPattern armyPattern, GameEntityGUID besiegedCityGuid, int recruiterLevel = 0)
	{
		City city = this.Empires[empireIndex].GetAgency<DepartmentOfTheInterior>().Cities.FirstOrDefault((City match) => match.GUID == besiegedCityGuid);
		if (city == null)
		{
			return;
		}
		float power = 0f;
		foreach (Empire other in this.Empires)
		{
			DepartmentOfDefense defense = (other.Index != empireIndex) ? other.GetAgency<DepartmentOfDefense>() : null;
			for (int index = 0; defense != null && index < defense.Armies.Count; index++)
			{
				if (this.worldPositionningService.GetDistance(defense.Armies[index].WorldPosition, city.WorldPosition) <= 2)
				{
					power += defense.Armies[index].GetPropertyValue(SimulationProperties.MilitaryPower);
				}
			}
		}
		armyPattern.Power = Math.Max(armyPattern.Power, power);
	}

	public int GetNumberOfCityDiscovered(Empire empire, Empire enemy)
	{
		List<City> cities;
		this.TryGetListOfCityToAttack(empire, enemy, out cities);
		return cities.Count;
	}

	public void RegisterAIBelief(int empireIndex, GameEntityGUID gameEntityGuid, AIBelief aiBelief)
	{
		Dictionary<GameEntityGUID, AIBelief> empireBeliefs;
		if (!this.beliefs.TryGetValue(empireIndex, out empireBeliefs))
		{
			empireBeliefs = new Dictionary<GameEntityGUID, AIBelief>();
			this.beliefs.Add(empireIndex, empireBeliefs);
		}
		empireBeliefs[gameEntityGuid] = aiBelief;
	}

	/// <summary>
	/// The land regions the empire reaches and has not explored to the ratio, the nearest to its cities and armies
	/// first.
	/// </summary>
	public bool TryGetListOfRegionToExplore(Empire empire, float explorationRatioToReach, out List<int> listOfRegionToExplore)
	{
		this.WorldAtlas.TryGetUnknownRegion(empire, explorationRatioToReach, out listOfRegionToExplore);
		return listOfRegionToExplore.Count > 0;
	}

	/// <summary>
	/// The land regions the empire reaches, has explored to the ratio and no one has colonized.
	/// </summary>
	public bool TryGetListOfRegionToColonize(Empire empire, float explorationRatioToReach, out List<Region> listOfRegionToColonize)
	{
		List<int> regions;
		this.WorldAtlas.TryGetUncolonizedRegion(empire, explorationRatioToReach, out regions);
		listOfRegionToColonize = regions.ConvertAll((int regionIndex) => this.worldPositionningService.World.Regions[regionIndex]);
		return listOfRegionToColonize.Count > 0;
	}

	/// <summary>
	/// The regions the empire reaches whose minor empire still has villages to pacify and that no other empire colonized,
	/// the empire's own regions first.
	/// </summary>
	public bool TryGetListOfRegionToPacify(Empire empire, out List<int> listOfRegionToPacify)
	{
		this.WorldAtlas.ComputeConnectedRegion(empire, out listOfRegionToPacify, (Region region) => !this.WorldAtlas.IsRegionPacified(empire, region) && (region.City == null || region.City.Empire == empire));
		return listOfRegionToPacify.Count > 0;
	}

	/// <summary>
	/// The regions of the enemy's cities the empire has discovered and not explored to the ratio.
	/// </summary>
	public bool TryGetListOfRegionToScout(Empire empire, Empire enemy, float explorationRatio, out List<Region> listOfRegionToExplore)
	{
		List<City> cities;
		this.TryGetListOfCityToAttack(empire, enemy, out cities);
		listOfRegionToExplore = cities.ConvertAll((City city) => city.Region).FindAll((Region region) => !this.WorldAtlas.IsRegionExplored(empire, region, explorationRatio));
		return listOfRegionToExplore.Count > 0;
	}

	public bool TryGetListOfRegionToScout_CHEAT(Empire empire, Empire enemy, float explorationRatio, out List<Region> listOfRegionToExplore)
	{
		listOfRegionToExplore = new List<City>(enemy.GetAgency<DepartmentOfTheInterior>().Cities).ConvertAll((City city) => city.Region).FindAll((Region region) => !this.WorldAtlas.IsRegionExplored(empire, region, explorationRatio));
		return listOfRegionToExplore.Count > 0;
	}

	/// <summary>
	/// The enemy's cities whose tile the empire has explored.
	/// </summary>
	public bool TryGetListOfCityToAttack(Empire empire, Empire enemy, out List<City> listOfCityToAttack)
	{
		listOfCityToAttack = new List<City>(enemy.GetAgency<DepartmentOfTheInterior>().Cities).FindAll((City city) => this.visibilityService.IsWorldPositionExploredFor(city.WorldPosition, empire));
		return listOfCityToAttack.Count > 0;
	}

	private float EvaluateMaxArmyPower(Empire empire, int regionIndex, Func<Empire, bool> match)
	{
		float power = 0f;
		foreach (Empire other in this.Empires)
		{
			DepartmentOfDefense defense = match(other) ? other.GetAgency<DepartmentOfDefense>() : null;
			for (int index = 0; defense != null && index < defense.Armies.Count; index++)
			{
				Army army = defense.Armies[index];
				if (this.worldPositionningService.GetRegionIndex(army.WorldPosition) == regionIndex && this.visibilityService.IsWorldPositionVisibleFor(army.WorldPosition, empire))
				{
					power = Math.Max(power, army.GetPropertyValue(SimulationProperties.MilitaryPower));
				}
			}
		}
		return power;
	}
}
