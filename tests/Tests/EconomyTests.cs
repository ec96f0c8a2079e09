using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs of the treasury and the science department (C10, C5) on an empire with a city as the game makes them: the
    /// departments made by the empire's CreateAgencies and initialized, the turn passes run by the empire.
    /// </summary>
    public class EconomyTests
    {
        private const string TurnEnd = "GameClientState_Turn_End";

        [Fact]
        public void C10_StocksChangeEachTurnByTheCitiesOutputAndUpkeep_ATransferBeyondTheStockIsRefused()
        {
            City city;
            EconomicEmpire empire = EconomyTests.MakeEmpireWithCity(out city);
            DepartmentOfTheTreasury treasury = empire.GetAgency<DepartmentOfTheTreasury>();

            // Dust: 2 workers x 2 less 1 of upkeep; growth: 3 workers x 1 food less 2 population.
            EconomyTests.Run(empire.DoPasses(EconomyTests.TurnEnd));
            Assert.Equal(3f, EconomyTests.Stock(treasury, empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney));
            Assert.Equal(1f, EconomyTests.Stock(treasury, city.SimulationObject, DepartmentOfTheTreasury.Resources.CityGrowth));
            EconomyTests.Run(empire.DoPasses(EconomyTests.TurnEnd));
            Assert.Equal(6f, EconomyTests.Stock(treasury, empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney));

            Assert.False(treasury.TryTransferResources(empire, DepartmentOfTheTreasury.Resources.EmpireMoney, -7f));
            Assert.Equal(6f, EconomyTests.Stock(treasury, empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney));
            Assert.True(treasury.TryTransferResources(empire, DepartmentOfTheTreasury.Resources.EmpireMoney, -6f));
            Assert.Equal(0f, EconomyTests.Stock(treasury, empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney));

            // Upkeep beyond the output empties the stock and no further.
            city.SetPropertyBaseValue(SimulationProperties.DustPopulation, 0f);
            EconomyTests.Run(empire.DoPasses(EconomyTests.TurnEnd));
            Assert.Equal(0f, EconomyTests.Stock(treasury, empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney));
        }

        [Fact]
        public void C5_AQueuedTechnologyIsResearchedWithTheEmpireResearchThenUnlocked_ACancelledOneLeavesTheQueue()
        {
            City city;
            EconomicEmpire empire = EconomyTests.MakeEmpireWithCity(out city);
            DepartmentOfTheTreasury treasury = empire.GetAgency<DepartmentOfTheTreasury>();
            DepartmentOfScience science = empire.GetAgency<DepartmentOfScience>();
            TechnologyDefinition parley = EconomyTests.Technology("TechnologyDefinitionMapActionParley", 10f);
            TechnologyDefinition other = EconomyTests.Technology("TechnologyDefinitionOther", 5f);
            TechnologyPrerequisite unlockedByParley = new TechnologyPrerequisite { XmlSimulationDescriptorReference = parley.Name };
            ConstructibleElementEventArgs unlocked = null;
            science.TechnologyUnlocked += (sender, e) => unlocked = e;

            science.ResearchQueue.Enqueue(new Construction(parley, (GameEntityGUID)1ul, StaticString.Empty));
            science.ResearchQueue.Enqueue(new Construction(other, (GameEntityGUID)2ul, StaticString.Empty));
            Assert.Equal(DepartmentOfScience.ConstructibleElement.State.InProgress, science.GetTechnologyState(parley));
            Assert.False(science.CanParley());
            Assert.False(unlockedByParley.Check(city.SimulationObject));

            // 3 science workers x 2 a turn: 6 of 10 after one turn, unlocked after the second, 2 left in the stock.
            EconomyTests.Run(empire.DoPasses(EconomyTests.TurnEnd));
            Assert.Equal(DepartmentOfScience.ConstructibleElement.State.InProgress, science.GetTechnologyState(parley));
            Assert.Null(unlocked);
            EconomyTests.Run(empire.DoPasses(EconomyTests.TurnEnd));
            Assert.Equal(DepartmentOfScience.ConstructibleElement.State.Researched, science.GetTechnologyState(parley));
            Assert.Same(parley, unlocked.ConstructibleElement);
            Assert.True(science.CanParley());
            Assert.True(unlockedByParley.Check(city.SimulationObject));
            Assert.Contains(empire.GetDescriptors(), descriptor => descriptor.Name == "ClassTimed");
            Assert.Equal(2f, EconomyTests.Stock(treasury, empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireResearch));

            MethodInfo cancel = typeof(DepartmentOfScience).GetMethod("CancelResearchProcessor", BindingFlags.Instance | BindingFlags.NonPublic);
            EconomyTests.Run((IEnumerator)cancel.Invoke(science, new object[] { new OrderCancelResearch(0, (GameEntityGUID)2ul) }));
            Assert.Equal(0, science.ResearchQueue.Length);
            Assert.Equal(DepartmentOfScience.ConstructibleElement.State.NotResearched, science.GetTechnologyState(other));
        }

        private static EconomicEmpire MakeEmpireWithCity(out City city)
        {
            Databases.Load(Path.Combine(AppContext.BaseDirectory, "Data"));
            EconomicEmpire empire = new EconomicEmpire();
            empire.SimulationObject.Tags.AddTag("EmpireTypeMajor");
            EconomyTests.Run(empire.Initialize());
            city = new City((GameEntityGUID)100ul) { Empire = empire };
            SimulationDescriptor classCity;
            Databases.GetDatabase<SimulationDescriptor>().TryGetValue("ClassCity", out classCity);
            city.AddDescriptor(classCity, false);
            empire.AddChild(city);
            city.SetPropertyBaseValue(SimulationProperties.Population, 2f);
            city.SetPropertyBaseValue(SimulationProperties.FoodPopulation, 3f);
            city.SetPropertyBaseValue(SimulationProperties.DustPopulation, 2f);
            city.SetPropertyBaseValue(SimulationProperties.SciencePopulation, 3f);
            empire.Refresh(false);
            return empire;
        }

        /// <summary>
        /// A technology row with its XML-read members set (XmlSerializer cannot read the interface-typed costs of
        /// ConstructibleElement yet).
        /// </summary>
        private static TechnologyDefinition Technology(string name, float cost)
        {
            TechnologyDefinition technology = new TechnologyDefinition();
            technology.XmlSerializableName = name;
            typeof(ConstructibleElement).GetProperty("XmlSerializableCosts").SetValue(technology, new IConstructionCost[] { new ConstructionCost(DepartmentOfTheTreasury.Resources.EmpireResearch, cost, false) });
            typeof(ConstructibleElement).GetProperty("XmlSerializableSimulationDescriptorReferences").SetValue(technology, new[] { new SimulationDescriptorReference("ClassTimed") });
            return technology;
        }

        private static float Stock(DepartmentOfTheTreasury treasury, SimulationObject location, StaticString resourceName)
        {
            float value;
            Assert.True(treasury.TryGetResourceStockValue(location, resourceName, out value, false));
            return value;
        }

        private static void Run(IEnumerator coroutine)
        {
            while (coroutine.MoveNext())
            {
                IEnumerator inner = coroutine.Current as IEnumerator;
                if (inner != null)
                {
                    EconomyTests.Run(inner);
                }
            }
        }

        /// <summary>
        /// A major empire's economy alone: its treasury and science departments, made and initialized by the empire.
        /// </summary>
        private class EconomicEmpire : MajorEmpire
        {
            public EconomicEmpire() : base("Empire#0", null, 0)
            {
            }

            protected override void CreateAgencies()
            {
                this.AddAgency(new DepartmentOfTheTreasury(this));
                this.AddAgency(new DepartmentOfScience(this));
            }
        }
    }
}
