/*
 * Checks the shipped Data folder against the code. After the Bootloader starts, every XML file in
 * Data/Databases must give a non-empty database of the type its file name names. Each row name the
 * code uses must exist, and every descriptor named by a mapping, trait, minor faction or season
 * must be a row. A second test loads the data directly, builds an empire, city and district
 * simulation tree from the shipped descriptors, and checks the values it computes and the growth
 * formula read from the registry. Both tests work on the static databases, and the first drives
 * the shared engine loop.
 */
using System;
using System.IO;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The game's definitions read from Data/: every database file loads at the start, the rows the code names are
    /// there, and the rules the game rests on hold with the shipped rows.
    /// </summary>
    [Collection("Engine")]
    public class DefinitionsTests
    {
        [Fact]
        public void TheStartLoadsEveryDatabaseFileAndFindsEachRowTheCodeNames()
        {
            // The engine loop is reset before and after, so Bootloader state does not leak between
            // the tests of the Engine collection.
            UnityEngine.EngineLoop.Reset();
            new UnityEngine.GameObject("Bootloader").AddComponent<global::Bootloader>();
            UnityEngine.EngineLoop.Run(3);

            string[] files = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Data", "Databases"), "*.xml");
            System.Reflection.MethodInfo rowCount = typeof(DefinitionsTests).GetMethod("RowCount", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            // The file name is read as a type name: X.xml means type X, looked up first in
            // Assembly-CSharp and then in Cyrotor. RowCount is generic, so it is called by
            // reflection; a name that resolves to no type fails the test. The file path is the
            // assertion message, so a failure names the file.
            Assert.All(files, file => Assert.True((int)rowCount.MakeGenericMethod(Type.GetType(Path.GetFileNameWithoutExtension(file) + ", Assembly-CSharp") ?? Type.GetType(Path.GetFileNameWithoutExtension(file) + ", Cyrotor")).Invoke(null, null) > 0, file));
            // Adding an enum to a string appends the member's name, so DistrictType.Center gives
            // "DistrictTypeCenter".
            DefinitionsTests.AssertRows<SimulationDescriptor>(
                "ClassEmpire", "ClassCity", "ClassDistrict", "ClassImprovement", "ClassConstruction", "ClassPointOfInterest", "ClassArmy", "ClassUnit", "ClassResearch", "EmpireTypeMajor",
                "ClassTimed", "ClassTimedBonus", "ClassSeason", "DistrictLevel0", "DistrictLevel1", "DistrictLevel2", "DistrictType" + DistrictType.Center,
                "DistrictType" + DistrictType.Exploitation, "DistrictType" + DistrictType.Extension, "CityStatusSiege", "CityStatusRazed",
                DepartmentOfTheInteriorNames.Besieger, DepartmentOfTheInteriorNames.Defender, "MainCity", "TerrainTagPointOfInterest", "FactionTraitBuyOutPopulation");
            DefinitionsTests.AssertRows<ResourceDefinition>("CityGrowth", "EmpireMoney", "EmpirePoint", "EmpireResearch", "Production");
            DefinitionsTests.AssertRows<UnitAbility>(UnitAbility.ReadonlyColonize, UnitAbility.UnitAbilityHealableWithDust);
            DefinitionsTests.AssertRows<UnitRank>("UnitRankStandard");
            DefinitionsTests.AssertRows<SeasonDefinition>("Summer");
            DefinitionsTests.AssertRows<PointOfInterestTemplate>("Village");
            DefinitionsTests.AssertRows<TerrainTypeMapping>("TerrainTypeOcean", "TerrainTypePrairie", "TerrainTypeForest", "TerrainTypeMountain");
            DefinitionsTests.AssertRows<BiomeTypeMapping>("BiomeTemperate", "BiomeCold");
            DefinitionsTests.AssertRows<AnomalyTypeMapping>("AnomalyTypeRuins");
            DefinitionsTests.AssertRows<Cyrotor.Endless.Fantasy.BoosterDefinition>("BoosterSacrificePopulation", "BoosterSacrificePopulationVariableDuration");
            DefinitionsTests.AssertRows<global::ConstructibleElement>("TechnologyDefinitionMapActionParley", "TechnologyDefinitionPopulationSacrifice");

            // A row is in the database of each of its types (the research screen reads the technologies of ConstructibleElement.xml there).
            DefinitionsTests.AssertRows<DepartmentOfScience.ConstructibleElement>("TechnologyDefinitionMapActionParley");
            // Distinct keeps the first occurrence of each class, so the plans must cover exactly
            // these four classes, first appearing in this order.
            Assert.Equal(new[] { "EmpirePlanMilitary", "EmpirePlanKnowledge", "EmpirePlanForeignAffairs", "EmpirePlanEconomy" }, DepartmentOfPlanificationAndDevelopment.GetEmpirePlanDefinitions().Select(plan => (string)plan.EmpirePlanClass).Distinct());

            // A member typed by an interface (or set by a protected setter) is read: the technology's Cost element.
            Assert.Equal("EmpireResearch", (string)Databases.GetDatabase<global::ConstructibleElement>().GetValue("TechnologyDefinitionMapActionParley").Costs.Single().ResourceName);
            Assert.Contains(Databases.GetDatabase<Faction>().GetValues(), faction => faction is MinorFaction);
            // At least two standard factions must be major ones, that is, not MinorFaction.
            Assert.True(Databases.GetDatabase<Faction>().GetValues().Count(faction => faction.IsStandard && !(faction is MinorFaction)) >= 2);

            // A major faction's traits are its affinity, its affinity mapping (which makes the empire a major one) and its own.
            Assert.Equal(
                new[] { "AffinityHighlanders", "AffinityMappingHighlanders", "FactionTraitBuyOutPopulation" },
                Faction.EnumerableTraits(Databases.GetDatabase<Faction>().GetValue("FactionHighlanders")).Select(trait => (string)trait.Name));
            Assert.Contains(Databases.GetDatabase<FactionTrait>().GetValue("AffinityMappingHighlanders").SimulationDescriptorReferences, reference => reference.Name == "EmpireTypeMajor");

            // Each descriptor that a mapping, trait, minor faction or season names is a row.
            IDatabase<SimulationDescriptor> descriptors = Databases.GetDatabase<SimulationDescriptor>();
            // All the names are gathered into one sequence; traits without descriptor references
            // are skipped, not treated as empty. Each name is the message of its own assertion, so
            // a failure names the missing descriptor.
            Assert.All(
                Databases.GetDatabase<TerrainTypeMapping>().GetValues().SelectMany(mapping => mapping.Layers)
                    .Concat(Databases.GetDatabase<BiomeTypeMapping>().GetValues().SelectMany(mapping => mapping.Layers))
                    .Concat(Databases.GetDatabase<RiverTypeMapping>().GetValues().SelectMany(mapping => mapping.Layers))
                    .Concat(Databases.GetDatabase<AnomalyTypeMapping>().GetValues().SelectMany(mapping => mapping.Layers))
                    .SelectMany(layer => layer.Samples).Select(sample => (string)sample.Value)
                    .Concat(Databases.GetDatabase<FactionTrait>().GetValues().Where(trait => trait.SimulationDescriptorReferences != null).SelectMany(trait => trait.SimulationDescriptorReferences).Select(reference => (string)reference.Name))
                    .Concat(Databases.GetDatabase<Faction>().GetValues().OfType<MinorFaction>().Select(faction => (string)faction.CityPacificationDescriptor.Name))
                    .Concat(Databases.GetDatabase<SeasonDefinition>().GetValues().SelectMany(season => season.GetSimulationDescriptorReferences()).Select(reference => (string)reference.Name)),
                name => Assert.True(descriptors.ContainsKey(name), name));
            UnityEngine.EngineLoop.Reset();
        }

        [Fact]
        public void TheCityDescriptorsTurnWorkersIntoTheEmpireIncomeAndTheGrowthFormulaReadsThePopulation()
        {
            // The data is loaded directly, without the engine loop.
            Databases.Load(Path.Combine(AppContext.BaseDirectory, "Data"));
            IDatabase<SimulationDescriptor> descriptors = Databases.GetDatabase<SimulationDescriptor>();
            SimulationObjectWrapper empire = new SimulationObjectWrapper("Empire#1");
            SimulationObjectWrapper city = new SimulationObjectWrapper("City#1");
            SimulationObjectWrapper district = new SimulationObjectWrapper("District#1");
            empire.AddDescriptor(descriptors.GetValue("ClassEmpire"));
            city.AddDescriptor(descriptors.GetValue("ClassCity"));
            district.AddDescriptor(descriptors.GetValue("ClassDistrict"));
            district.AddDescriptor(descriptors.GetValue("DistrictType" + DistrictType.Center));
            empire.AddChild(city);
            city.AddChild(district);
            // The city has population 4, with 3 of its workers on food and 1 on dust.
            city.SetPropertyBaseValue(SimulationProperties.Population, 4f);
            city.SetPropertyBaseValue(SimulationProperties.FoodPopulation, 3f);
            city.SetPropertyBaseValue(SimulationProperties.DustPopulation, 1f);
            // Refreshing the empire after all base values are set makes the values below reflect
            // them, down through the city and district.
            empire.Refresh();

            // The expected values are written as their parts: growth 3 - 4 = -1 from the 3 food
            // workers and population 4, production 1, and money 2 + 1 - 1 = 2.
            Assert.Equal(3f - 4f, city.GetPropertyValue("NetCityGrowth"));
            Assert.Equal(1f, city.GetPropertyValue("NetProduction"));
            Assert.Equal(2f + 1f - 1f, empire.GetPropertyValue("NetEmpireMoney"));

            // A trait's descriptor on the empire reaches its cities.
            empire.AddDescriptor(descriptors.GetValue("FactionTraitRiverfolkFarmers"));
            // Without a second refresh, the city would still show the growth computed before the
            // trait was added.
            empire.Refresh();
            // With the trait, the expected growth is 6 - 4 = 2, so the trait's descriptor on the
            // empire changes the value on its child city.
            Assert.Equal(6f - 4f, city.GetPropertyValue("NetCityGrowth"));

            InterpreterContext context = new InterpreterContext(null);
            // The formula string from the registry is transformed once and then run against the
            // context with different Population values.
            object[] growth = Interpreter.InfixTransform(Runtime.Registry.GetValue<string>("Gameplay/Agencies/DepartmentOfTheInterior/GrowthFormula"));
            context.Register("Population", 1f);
            Assert.Equal(0f, Convert.ToSingle(Interpreter.Execute(growth, context)));
            // Registering Population again replaces the 1 given before, so the formula gives 0 at
            // population 1 and a positive value at 3.
            context.Register("Population", 3f);
            Assert.True(Convert.ToSingle(Interpreter.Execute(growth, context)) > 0f);
        }

        private static int RowCount<T>()
        {
            // Passing false means a type with no database gives 0 rows here, so the check above
            // fails with the file's name rather than throwing.
            IDatabase<T> database = Databases.GetDatabase<T>(false);
            return database == null ? 0 : database.GetValues().Length;
        }

        private static void AssertRows<T>(params string[] names)
        {
            IDatabase<T> database = Databases.GetDatabase<T>();
            // The message joins the type and row name, so a failure says which database lacks
            // which row.
            Assert.All(names, name => Assert.True(database.ContainsKey(name), typeof(T).Name + " " + name));
        }

        /// <summary>
        /// The descriptor names that DepartmentOfTheInterior reads (the class waits for the game model).
        /// </summary>
        private static class DepartmentOfTheInteriorNames
        {
            public const string Besieger = "ArmyStatusBesieger";

            public const string Defender = "ArmyStatusCityDefender";
        }
    }
}
