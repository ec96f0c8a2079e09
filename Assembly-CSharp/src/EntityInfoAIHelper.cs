/*
 * Answers AI questions about cities and empires: city maturity, approval status, districts next to
 * a position, siege length, and whether a minor faction may attack armies. Initialize must run
 * first, since it fetches the game, the scheduler and three registry thresholds, then registers
 * the helper as IEntityInfoAIHelper. IsCityMature builds on GetCityLevelOfImprovment, and
 * IsEmpireInApprovalStatus repeats IsCityInApprovalStatus over every city.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor;

public class EntityInfoAIHelper : AIHelper, IEntityInfoAIHelper, IService
{
	public EntityInfoAIHelper()
	{
	}

	public override IEnumerator Initialize(IServiceContainer serviceContainer, Game game)
	{
		yield return base.Initialize(serviceContainer, game);
		IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
		this.game = (gameService.Game as Game);
		ISessionService sessionService = Cyrotor.Unity.Framework.Services.GetService<ISessionService>();
		Session session = sessionService.Session as Session;
		if (session != null)
		{
			GameServer gameServer = session.GameServer as GameServer;
			if (gameServer != null)
			{
				// aiScheduler stays null unless the session has a GameServer, and
				// IsMinorFactionAttackingArmy depends on it.
				this.aiScheduler = gameServer.AIScheduler;
			}
		}
		// Each registry read falls back to the field's current value, which is zero unless set
		// earlier, so a missing key leaves that threshold at zero.
		this.levelOfImprovmentForMatureCity = Runtime.Registry.GetValue<float>(EntityInfoAIHelper.registryPath + "LevelOfImprovmentForMatureCity", this.levelOfImprovmentForMatureCity);
		this.numberOfExtensionForMatureCity = Runtime.Registry.GetValue<int>(EntityInfoAIHelper.registryPath + "NumberOfExtensionForMatureCity", this.numberOfExtensionForMatureCity);
		this.numberOfTurnInBesiege = Runtime.Registry.GetValue<int>(EntityInfoAIHelper.registryPath + "NumberOfTurnInBesiege", this.numberOfTurnInBesiege);
		// Registration comes last, so other code only finds the helper after its thresholds are
		// loaded.
		serviceContainer.AddService<IEntityInfoAIHelper>(this);
		yield break;
	}

	public override void Release()
	{
		this.aiScheduler = null;
		this.game = null;
		base.Release();
	}

	public bool IsMinorFactionAttackingArmy(Region region)
	{
		AIEntity_MinorEmpire aientity_MinorEmpire;
		if (this.aiScheduler.TryGetMinorEmpireAIEntity(region, out aientity_MinorEmpire) && aientity_MinorEmpire != null)
		{
			// Only the current deployment step decides, and a region with no minor-empire AI
			// entity gives false.
			AIMinorEmpireDeploymentStep deploymentStep = aientity_MinorEmpire.GetDeploymentStep();
			if (deploymentStep.ArmyAttackAllowed)
			{
				return true;
			}
		}
		return false;
	}

	public bool IsCityMature(City city)
	{
		// Both limits must hold: with limits 0.5 and 2, a city at 0.6 with one extension is not
		// mature.
		return this.GetCityLevelOfImprovment(city) >= this.levelOfImprovmentForMatureCity && city.ExtensionCount >= this.numberOfExtensionForMatureCity;
	}

	public bool IsEmpireInApprovalStatus(Empire empire, StaticString status)
	{
		DepartmentOfTheInterior agency = empire.GetAgency<DepartmentOfTheInterior>();
		int i = 0;
		// Returns true at the first city with the status, and an empire with no cities gives
		// false.
		while (i < agency.Cities.Count)
		{
			if (this.IsCityInApprovalStatus(empire, agency.Cities[i], status))
			{
				return true;
			}
			i++;
		}
		return false;
	}

	public bool IsCityInApprovalStatus(Empire empire, City city, StaticString status)
	{
		DepartmentOfHealth agency = empire.GetAgency<DepartmentOfHealth>();
		ApprovalStatus approvalStatusFor = agency.GetApprovalStatusFor(city);
		for (int i = 0; i < approvalStatusFor.SimulationDescriptorReferences.Length; i++)
		{
			if (approvalStatusFor.SimulationDescriptorReferences[i].Name == status)
			{
				return true;
			}
		}
		return false;
	}

	public int GetNumberOfTurnInBesiege()
	{
		return this.numberOfTurnInBesiege;
	}

	public float GetCityLevelOfImprovment(City city)
	{
		// availableCost sums the production cost of every improvement the empire can currently build, and
		// builtCost sums the cost of those the city already has.
		float availableCost = 0f;
		float builtCost = 0f;
		DepartmentOfIndustry agency = city.Empire.GetAgency<DepartmentOfIndustry>();
		DepartmentOfIndustry.ConstructibleElement[] availableConstructibleElements = ((IConstructibleElementDatabase)agency).GetAvailableConstructibleElements(new StaticString[]
		{
			CityImprovementDefinition.ReadOnlyCategory
		});
		DepartmentOfTheTreasury agency2 = city.Empire.GetAgency<DepartmentOfTheTreasury>();
		for (int i = 0; i < availableConstructibleElements.Length; i++)
		{
			DepartmentOfIndustry.ConstructibleElement constructibleElement = availableConstructibleElements[i];
			availableCost += DepartmentOfTheTreasury.GetProductionCostWithBonus(city.SimulationObject, constructibleElement, DepartmentOfTheTreasury.Resources.Production);
			for (int j = 0; j < city.CityImprovements.Count; j++)
			{
				if (city.CityImprovements[j].CityImprovementDefinition.Name == constructibleElement.Name)
				{
					builtCost += DepartmentOfTheTreasury.GetProductionCostWithBonus(city.SimulationObject, constructibleElement, DepartmentOfTheTreasury.Resources.Production);
				}
			}
		}
		// With nothing available the city counts as fully improved; otherwise costs of 100 and 50,
		// with only the 50 built, give 50 / 150, about 0.33.
		if (availableCost == 0f)
		{
			return 1f;
		}
		return builtCost / availableCost;
	}

	public bool GetListOfDistrictToInteractWith(WorldPosition position, City city, out List<GameEntityGUID> list)
	{
		IWorldPositionningService service = ((Cyrotor.Unity.Framework.IServiceProvider)this.game.Services).GetService<IWorldPositionningService>();
		// list is always a new list, and it is empty when the method returns false.
		list = new List<GameEntityGUID>();
		for (int i = 0; i < city.Districts.Count; i++)
		{
			// Only districts exactly one tile away count, and exploitation districts never do.
			if (city.Districts[i].Type != DistrictType.Exploitation && service.GetDistance(position, city.Districts[i].WorldPosition) == 1)
			{
				list.Add(city.Districts[i].GUID);
			}
		}
		return list.Count > 0;
	}

	private static string registryPath = "AI/MajorEmpire/";

	private Game game;

	private AIScheduler aiScheduler;

	private float levelOfImprovmentForMatureCity;

	private int numberOfExtensionForMatureCity;

	private int numberOfTurnInBesiege;
}
