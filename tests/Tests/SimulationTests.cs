/*
 * Checks the simulation layer: property values computed after Refresh, tree paths and
 * prerequisites, formula interpretation, effect text lines, wrapper events and XML save and load.
 * Objects come either from the descriptor database in the Data folder beside the test binaries,
 * through MakeEmpireCityDistrict, or from descriptors built in code through Node, Descriptor and
 * Modifier. Every read of a computed value follows a Refresh of the tree root or object. Modifier
 * paths such as "ClassEmpire/ClassCity/ClassDistrict" pick targets by class tags down the tree
 * from the holder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Simulation.SimulationModifierDescriptors;
using Xunit;
using Operation = Cyrotor.Unity.Simulation.SimulationModifierDescriptor.ModifierOperation;

namespace Tests
{
    /// <summary>
    /// The simulation: properties from descriptors along the tree, prerequisites and formulas, effect texts.
    /// </summary>
    public class SimulationTests
    {
        /// <summary>
        /// Every access loads the database from disk again before returning it.
        /// </summary>
        private static IDatabase<SimulationDescriptor> Descriptors
        {
            get
            {
                // AppContext.BaseDirectory is the test output folder.
                Databases.Load(Path.Combine(AppContext.BaseDirectory, "Data"));
                return Databases.GetDatabase<SimulationDescriptor>();
            }
        }

        [Fact]
        public void PropertiesComeFromTheDescriptorsOfTheTreeAndFollowDescriptorChanges()
        {
            SimulationObjectWrapper empire, city, district;
            SimulationTests.MakeEmpireCityDistrict(out empire, out city, out district);
            // Raises DistrictFood by 50% on each district under a city under an empire, with the
            // empire as holder.
            SimulationDescriptor harvest = SimulationTests.Descriptor("Harvest", SimulationTests.Modifier("DistrictFood", Operation.Percent, "0.5", "ClassEmpire/ClassCity/ClassDistrict"));

            empire.Refresh();
            // With the helper's base values, WorkedFood is 2 and CityFood is WorkedFood 2 plus
            // DistrictFood 4, giving 6. The empire's Population is 3, the same as its one city's.
            Assert.Equal(new[] { 2f, 6f, 3f }, new[] { city.GetPropertyValue(SimulationProperties.WorkedFood), city.GetPropertyValue(SimulationProperties.CityFood), empire.GetPropertyValue(SimulationProperties.Population) });
            empire.AddDescriptor(harvest);
            empire.Refresh();
            // DistrictFood 4 plus 50% gives 6, so CityFood becomes 2 + 6 = 8; removing the
            // descriptor brings it back to 6.
            Assert.Equal(6f, district.GetPropertyValue(SimulationProperties.DistrictFood));
            Assert.Equal(8f, city.GetPropertyValue(SimulationProperties.CityFood));
            empire.RemoveDescriptor(harvest);
            empire.Refresh();
            Assert.Equal(6f, city.GetPropertyValue(SimulationProperties.CityFood));
        }

        [Fact]
        public void PrerequisitesCheckTheTreeAndFormulasReadProperties()
        {
            SimulationObjectWrapper empire, city, district;
            SimulationTests.MakeEmpireCityDistrict(out empire, out city, out district);
            empire.Refresh();
            Prerequisite[] prerequisites =
            {
                new PathPrerequisite { XmlSerializablePath = "../ClassEmpire" },
                new InterpreterPrerequisite { XmlSerializableFormula = "$(Population) >= 3 && $(CityFood) > $(WorkedFood)" },
                new PathPrerequisite { XmlSerializablePath = "ClassCity,CityStatusSiege", Inverted = true }
            };
            // For the city this gives 3 * 2 + 6 / 4 = 6 + 1.5 = 7.5, so the division is not
            // integral.
            AIParameter parameter = new AIParameter { XmlSerializableInterperterValue = "$(Population) * 2 + $(CityFood) / 4" };

            Assert.All(prerequisites, prerequisite => Assert.True(prerequisite.Check(city)));
            Assert.Equal(7.5f, parameter.GetValue(city));
            // Adding the tag flips only the inverted path check.
            city.SimulationObject.Tags.AddTag("CityStatusSiege");
            Assert.False(prerequisites[2].Check(city));
            // The empire has no ClassEmpire parent, and the same formula is false in the
            // district's context.
            Assert.False(prerequisites[0].Check(empire));
            Assert.False(prerequisites[1].Check(new InterpreterContext(district)));
        }

        [Fact]
        public void TheEffectParserWritesALineForEachModifierAndBreaksPropertiesDown()
        {
            SimulationObjectWrapper empire, city, district;
            SimulationTests.MakeEmpireCityDistrict(out empire, out city, out district);
            empire.Refresh();
            // The parser needs a GuiService component, which is put on a new GameObject.
            SimulationEffectParser parser = new SimulationEffectParser { GuiService = new UnityEngine.GameObject("GUI").AddComponent<GuiService>() };
            List<EffectDescription> lines = new List<EffectDescription>();
            SimulationDescriptor bonus = SimulationTests.Descriptor("Harvest", SimulationTests.Modifier("DistrictFood", Operation.Percent, "0.5", "ClassEmpire/ClassCity/ClassDistrict"), SimulationTests.Modifier("CityFood", Operation.Flat, "-1"));
            // The holder carries RemainingTime 3, which appears as "(3 turns)" on the bonus lines.
            SimulationObjectWrapper timedBonus = new SimulationObjectWrapper("Booster");
            timedBonus.AddDescriptor(new SimulationDescriptor { Name = "ClassTimedBonus", Type = "ClassTimed" });
            timedBonus.SetPropertyBaseValue(SimulationProperties.RemainingTime, 3f);
            timedBonus.Refresh();

            // Lines are appended in call order: the class's formulas, then the bonus modifiers,
            // then the breakdowns of DistrictFood and CityFood.
            parser.ParseSimulationDescriptor("ClassCity", lines, "ClassCity", null);
            parser.ParseSimulationDescriptor(bonus, lines, "ClassCity", false, timedBonus, true);
            parser.ParseSimulationPropertyModifiers(city, SimulationProperties.DistrictFood, lines);
            // The expected list shows this call writing the CityFood contributions with a minus
            // sign.
            parser.ParseSimulationPropertyModifiers(city, SimulationProperties.CityFood, lines, true);

            // Only food lines are compared, and NetCityGrowth lines are filtered out, so lines for
            // other properties do not affect the test.
            Assert.Equal(
                new[] { "+FoodPopulation x BaseFoodPerPopulation WorkedFood", "+WorkedFood CityFood", "+DistrictFood CityFood", "+50% DistrictFood on ClassDistrict (3 turns)", "-1 CityFood (3 turns)", "+4 DistrictFood from ClassDistrict", "-2 CityFood from WorkedFood", "-4 CityFood from DistrictFood" },
                lines.Select(line => line.ToString()).Where(line => line.Contains("Food") && !line.Contains("NetCityGrowth")));
        }

        [Fact]
        public void ModifiersApplyInOperationOrderWithinTheBoundsOfTheProperty()
        {
            SimulationObject unit = new SimulationObject("Unit");
            SimulationDescriptor stats = SimulationTests.Descriptor(
                "Stats",
                SimulationTests.Modifier("Attack", Operation.Percent, "0.5"),
                SimulationTests.Modifier("Attack", Operation.Multiplication, "2"),
                SimulationTests.Modifier("Attack", Operation.Flat, "2"),
                SimulationTests.Modifier("Attack", Operation.Percent, "0.5"),
                SimulationTests.Modifier("Attack", Operation.Ignore, "1000"),
                SimulationTests.Modifier("Attack", Operation.Maximum, "50"),
                SimulationTests.Modifier("Defense", Operation.Minimum, "9"),
                SimulationTests.Modifier("Defense", Operation.Force, "7"),
                SimulationTests.Modifier("Health", Operation.Flat, "3"),
                SimulationTests.Modifier("Morale", Operation.Flat, "Morale"));
            // An empty modifier path targets the holder itself, so all of these apply to the unit.
            stats.SimulationPropertyDescriptors = new[]
            {
                new SimulationPropertyDescriptor { Name = "Attack", BaseValue = 10 },
                new SimulationPropertyDescriptor { Name = "Defense", BaseValue = 3, MaxValue = 8 },
                new SimulationPropertyDescriptor { Name = "Health", BaseValue = 5, IsSealed = true },
                new SimulationPropertyDescriptor { Name = "Morale", BaseValue = 1 }
            };
            unit.AddDescriptor(stats);

            unit.Refresh();

            // Attack 48 is (10 + 2) * 2 * (1 + 0.5 + 0.5): flat first, then multiplication, then
            // the two percents summed. Ignore adds nothing, and 48 stays under Maximum 50.
            Assert.Equal(48f, unit.GetPropertyValue("Attack"));
            // Defense 8 is the MaxValue bound; it can only come from capping a value above 8, such
            // as the Minimum 9.
            Assert.Equal(8f, unit.GetPropertyValue("Defense"));
            // Health is sealed, so the Flat +3 leaves its base value 5.
            Assert.Equal(5f, unit.GetPropertyValue("Health"));
            // Morale's flat value names Morale itself and reads its base 1, giving 1 + 1 = 2.
            Assert.Equal(2f, unit.GetPropertyValue("Morale"));
        }

        [Fact]
        public void PathsSelectObjectsByTagsAndForwardingAndBindOnSourceReadsTheHolder()
        {
            SimulationObject empire = SimulationTests.Node("Empire", null, "ClassEmpire");
            SimulationObject city = SimulationTests.Node("City", empire, "ClassCity");
            SimulationObject land = SimulationTests.Node("Land", city, "ClassDistrict");
            SimulationObject sea = SimulationTests.Node("Sea", city, "ClassDistrict", "Sea");
            SimulationObject army = SimulationTests.Node("Army", empire, "ClassArmy");
            SimulationObject unit = SimulationTests.Node("Unit", army, "ClassUnit");
            SimulationObject hero = SimulationTests.Node("Hero", empire, "ClassHero");
            SimulationObject item = SimulationTests.Node("Item", hero, "ClassItem");
            army.ModifierForward = ModifierForwardType.ChildrenOnly;
            hero.ModifierForward = ModifierForwardType.All;
            SimulationModifierDescriptor fromHolder = SimulationTests.Modifier("Value", Operation.Flat, "Bonus", "ClassEmpire/ClassCity/ClassDistrict,!Sea");
            fromHolder.IsBindOnSource = true;
            empire.AddDescriptor(SimulationTests.Descriptor(
                "Bonuses",
                fromHolder,
                SimulationTests.Modifier("Value", Operation.Flat, "4", "ClassEmpire/ClassCity"),
                SimulationTests.Modifier("Value", Operation.Flat, "2", "ClassEmpire/ClassArmy"),
                SimulationTests.Modifier("Value", Operation.Flat, "1", "ClassEmpire/ClassHero"),
                SimulationTests.Modifier("Value", Operation.Flat, "100", "ClassCity")));
            empire.SetPropertyBaseValue("Bonus", 3f);

            empire.Refresh();

            // City 4 also appears in both districts through default forwarding. Land adds 3 from
            // the empire's Bonus because the modifier binds on its source, while sea is excluded
            // by !Sea. Army, with ChildrenOnly, passes +2 to its unit but keeps 0. Hero, with All,
            // keeps +1 and passes it on to its item. The bare ClassCity path, taken from the
            // empire, reaches nothing.
            Assert.Equal(new[] { 0f, 4f, 7f, 4f, 0f, 2f, 1f, 1f }, new[] { empire, city, land, sea, army, unit, hero, item }.Select(node => node.GetPropertyValue("Value")));
            // The leading "..." lets the path climb from the land district to the empire, which
            // has a single army.
            Assert.Equal(new[] { army }, new SimulationPath(".../ClassEmpire/ClassArmy").GetValidatedObjects(land));
            // The unit's parent is the army, not a city.
            Assert.False(new SimulationPath("../ClassCity").IsSimulationObjectValid(unit));
            Assert.False(new SimulationPath("ClassCity,Winter").IsSimulationObjectValid(city));
            // Global tags count as tags of every object; they are removed afterwards because this
            // state is shared with other tests.
            SimulationGlobal.AddGlobalTags(new[] { "Winter" });
            Assert.True(new SimulationPath("ClassCity,Winter").IsSimulationObjectValid(city));
            SimulationGlobal.RemoveGlobalTags(new[] { "Winter" });
        }

        [Fact]
        public void WrappersCountHeldDescriptorsSwapThemByTypeAndTellWhatChanged()
        {
            SimulationObjectWrapper parent = new SimulationObjectWrapper("Parent");
            SimulationObjectWrapper district = new SimulationObjectWrapper("District");
            parent.AddChild(district);
            SimulationDescriptor land = SimulationTests.Descriptor("DistrictTypeLand", "DistrictType", "Yield");
            SimulationDescriptor sea = SimulationTests.Descriptor("DistrictTypeSea", "DistrictType", "Yield");
            List<string> events = new List<string>();
            // Records each descriptor collection change as "Action Element" and each Refreshed
            // raise of the district.
            district.DescriptorCollectionChanged += (sender, e) => events.Add(e.Action + " " + e.Element);
            district.Refreshed += sender => events.Add("Refreshed");

            district.AddDescriptor(land);
            // The second add of the same descriptor records no event.
            district.AddDescriptor(land, true);
            district.RemoveDescriptor(land);
            // After one add was removed, the tag is still present.
            Assert.True(district.SimulationObject.Tags.Contains("DistrictTypeLand"));
            district.SetPropertyBaseValue("Yield", 5f);
            // Swapping by type records an Add of DistrictTypeSea followed by a Remove of
            // DistrictTypeLand.
            district.SwapDescriptor(sea);
            parent.Refresh();
            parent.Refresh(true);

            // Only one Refreshed is recorded, though the parent was refreshed twice.
            Assert.Equal(new[] { "Add DistrictTypeLand", "Remove DistrictTypeLand", "Add DistrictTypeSea", "Remove DistrictTypeLand", "Refreshed" }, events);
            Assert.False(district.SimulationObject.Tags.Contains("DistrictTypeLand"));
            // Both descriptors declare Yield, so its base value 5 survives the swap.
            Assert.Equal(5f, district.GetPropertyValue("Yield"));
            // The flat duplicate keeps the base value but holds no descriptors, so it still reads
            // 5 after the original drops Yield.
            SimulationObject duplicate = district.SimulationObject.DuplicateFlat("Copy");
            district.RemoveDescriptorByType("DistrictType");
            Assert.False(district.HasProperty("Yield"));
            Assert.Equal(5f, duplicate.GetPropertyBaseValue("Yield"));
            Assert.Empty(duplicate.DescriptorHolders);
        }

        [Fact]
        public void WrappersSaveAndLoadTheirDescriptorsBaseValuesAndTags()
        {
            SimulationObjectWrapper empire, city, district;
            SimulationTests.MakeEmpireCityDistrict(out empire, out city, out district);
            city.SimulationObject.Tags.AddTag("CityStatusRazed");
            MemoryStream stream = new MemoryStream();
            using (Cyrotor.Xml.XmlWriter writer = Cyrotor.Xml.XmlWriter.Create(stream))
            {
                // Serializes only the city wrapper, so the loaded copy has no empire parent.
                writer.WriteElementSerializable("City", ref city);
            }

            stream.Position = 0;
            SimulationObjectWrapper loaded = Cyrotor.Xml.XmlReader.Create(stream).ReadElementSerializable<SimulationObjectWrapper>("City");
            // Computed values are read again only after this refresh.
            loaded.Refresh();

            Assert.Equal("City#1", (string)loaded.Name);
            Assert.Equal("ClassCity", (string)loaded.GetDescriptorNameFromType("Class"));
            Assert.True(loaded.SimulationObject.Tags.Contains("CityStatusRazed"));
            // WorkedFood 2 is recomputed from the saved FoodPopulation base value and the
            // ClassCity descriptor.
            Assert.Equal(2f, loaded.GetPropertyValue(SimulationProperties.WorkedFood));
        }

        [Fact]
        public void InterpreterKeepsPrecedenceReadsRegistersAndRejectsBrokenFormulas()
        {
            SimulationObject target = new SimulationObject("Target");
            target.SetPropertyBaseValue("Health", 4f);
            target.Refresh();
            InterpreterContext context = new InterpreterContext(target);
            context.Register("Target", target);
            context.Register("Class", (StaticString)"Archer");
            context.Register("Health", 1);

            // Multiplication and division come before addition, and unary minus binds tightest: 1
            // + 6 - (-2) = 9.
            Assert.Equal(9f, Interpreter.Execute(Interpreter.InfixTransform("1 + 2 * 3 - -4 / 2"), null));
            // $(Health) reads the registered value 1 while $(Target.Health) reads the object's
            // property 4, giving (1 + 1) * 4 + 1 = 9.
            Assert.Equal(9f, Interpreter.Execute(Interpreter.InfixTransform("(1 + $(Health)) * $(Target.Health) + 1"), context));
            Assert.Equal(true, Interpreter.Execute(Interpreter.InfixTransform("$(Class) == 'Archer' && ($(Health) > 2 || true)"), context));
            // Each of these fails while being transformed to postfix, before any execution.
            foreach (string broken in new[] { "1 +", "(1", "1)", "1 2", "foo(1)", "$(Health" })
            {
                Assert.Throws<FormatException>(() => Interpreter.InfixTransform(broken));
            }
        }

        /// <summary>
        /// Builds an empire, city and district from database class descriptors as one parent chain,
        /// and sets the base values that the food and population numbers in the tests are derived
        /// from.
        /// </summary>
        private static void MakeEmpireCityDistrict(out SimulationObjectWrapper empire, out SimulationObjectWrapper city, out SimulationObjectWrapper district)
        {
            IDatabase<SimulationDescriptor> descriptors = SimulationTests.Descriptors;
            empire = new SimulationObjectWrapper("Empire#1");
            city = new SimulationObjectWrapper("City#1");
            district = new SimulationObjectWrapper("District#1");
            empire.AddDescriptor(descriptors.GetValue("ClassEmpire"));
            city.AddDescriptor(descriptors.GetValue("ClassCity"));
            district.AddDescriptor(descriptors.GetValue("ClassDistrict"));
            empire.AddChild(city);
            city.AddChild(district);
            city.SetPropertyBaseValue(SimulationProperties.Population, 3f);
            city.SetPropertyBaseValue(SimulationProperties.FoodPopulation, 2f);
            district.SetPropertyBaseValue(SimulationProperties.DistrictFood, 4f);
        }

        private static SimulationObject Node(string name, SimulationObject parent, params string[] tags)
        {
            SimulationObject node = new SimulationObject(name);
            // Tags are joined with commas because ParseTags takes one comma-separated string;
            // every node gets Value 0 so it exists on each node.
            node.Tags.ParseTags(string.Join(",", tags));
            node.SetPropertyBaseValue("Value", 0f);
            if (parent != null)
            {
                parent.AddChild(node);
            }

            return node;
        }

        /// <summary>
        /// Builds a typed descriptor that declares one property, so descriptors of the same type
        /// can be swapped or removed by type.
        /// </summary>
        private static SimulationDescriptor Descriptor(string name, string type, string property)
        {
            return new SimulationDescriptor { Name = name, Type = type, SimulationPropertyDescriptors = new[] { new SimulationPropertyDescriptor { Name = property } } };
        }

        private static SimulationDescriptor Descriptor(string name, params SimulationModifierDescriptor[] modifiers)
        {
            return new SimulationDescriptor { Name = name, SimulationModifierDescriptors = modifiers };
        }

        /// <summary>
        /// The value is a string, so it can hold either a number or a property name; an empty path
        /// targets the holder itself.
        /// </summary>
        private static SimulationModifierDescriptor Modifier(string property, Operation operation, string value, string path = "")
        {
            return new SingleSimulationModifierDescriptor { XmlSerializableTargetPropertyName = property, Operation = operation, XmlSerializableValue = value, XmlSerializablePath = path };
        }
    }
}
