/*
 * Tests an empire's setup and its pass scheduler, then an order's serialization and dispatch. The
 * test empire adds a PassAgency whose initialization registers named passes per context, each with
 * the names it depends on. DoPasses runs one context's passes in dependency order, and Ran records
 * each one as it completes. The second test packs an order and unpacks it into an object built
 * without a constructor. An OrderProcessorInfo built from the agency's attribute then filters the
 * order through the preprocessor and runs the processor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The game model's framework layer: an empire's agencies and the passes they register, and orders on
    /// the wire and to their processors.
    /// </summary>
    public class GameModelTests
    {
        [Fact]
        public void Empire_RunsThePassesOfAStateInDependencyOrderAndFindsItsAgencies()
        {
            TestEmpire empire = new TestEmpire();
            Cyrotor.Coroutine.StartCoroutine(empire.Initialize()).RunUntilIsFinished();

            // The test expects the PassAgency to be first in the empire's agency list after
            // initialization.
            Assert.Same(empire.Agencies[0], empire.GetAgency<PassAgency>());
            // OtherAgency is never added, so the lookup returns null rather than throwing.
            Assert.Null(empire.GetAgency<OtherAgency>());

            // As DepartmentOfTheInterior registers them: each after those it names, an unknown name ignored.
            Cyrotor.Coroutine.StartCoroutine(empire.DoPasses("GameClientState_Turn_End")).RunUntilIsFinished();
            PassAgency agency = empire.GetAgency<PassAgency>();
            // Registration runs in reverse: CollectResources has no dependencies and runs first,
            // then ComputeCityProduction, whose unknown "NotRegistered" is skipped.
            // ComputeCityPopulation waits for both of those, and so on down the chain.
            Assert.Equal(new[] { "CollectResources", "ComputeCityProduction", "ComputeCityPopulation", "ComputeCityDefensePoint", "CityUnitHealthPerTurnGain" }, agency.Ran);

            // Clearing lets the next assertion see only the passes of the other context.
            agency.Ran.Clear();
            Cyrotor.Coroutine.StartCoroutine(empire.DoPasses("GameServerState_Turn_Begin")).RunUntilIsFinished();
            Assert.Equal(new[] { "DestroyRazedCities" }, agency.Ran);

            // A and B each depend on the other, so no order exists; the error surfaces
            // synchronously from StartCoroutine because no handler is given.
            empire.RegisterPass("Cycle", "A", agency.Pass, "B");
            empire.RegisterPass("Cycle", "B", agency.Pass, "A");
            Assert.Throws<InvalidOperationException>(() => Cyrotor.Coroutine.StartCoroutine(empire.DoPasses("Cycle")));
        }

        [Fact]
        public void Order_CrossesTheWireWithItsBaseFieldsAndReachesItsProcessor()
        {
            OrderAssignPopulation order = new OrderAssignPopulation(2, new GameEntityGUID(42ul), new StaticString[] { "FoodPopulation", "IndustryPopulation" }, new float[] { 3f, 1f });
            order.TicketNumber = 7ul;
            MemoryStream stream = new MemoryStream();
            order.Pack(new Cyrotor.Unity.Messaging.BinaryWriter(stream));
            // Rewinding is needed before reading back the bytes that Pack wrote.
            stream.Position = 0;

            // The receiver makes the order without a constructor, as the post-order messages do.
            OrderAssignPopulation received = (OrderAssignPopulation)FormatterServices.GetUninitializedObject(typeof(OrderAssignPopulation));
            received.Unpack(new Cyrotor.Unity.Messaging.BinaryReader(stream));
            Assert.Equal(2, received.EmpireIndex);
            Assert.Equal(7ul, received.TicketNumber);
            Assert.Equal(42ul, (ulong)received.CityGuid);
            Assert.Equal("IndustryPopulation", (string)received.PopulationNames[1]);
            Assert.Equal(new[] { 3f, 1f }, received.PopulationValues);
            // Unpack consumes exactly what Pack wrote, with nothing left over.
            Assert.Equal(stream.Length, stream.Position);

            OrderProcessorInfo info = new OrderProcessorInfo();
            OrderProcessorAttribute attribute = (OrderProcessorAttribute)Attribute.GetCustomAttribute(typeof(PassAgency), typeof(OrderProcessorAttribute));
            // A fresh agency on an uninitialized empire, so Ran starts empty.
            PassAgency agency = new PassAgency(new TestEmpire());
            info.Initialize(agency, attribute);
            // The order's empire index 2 differs from the agency's empire, so the preprocessor
            // rejects it. Setting it to 0 matches, as the next call shows.
            Assert.False(info.Preprocess(received));
            received.EmpireIndex = 0;
            Assert.True(info.Preprocess(received));
            // Process is a coroutine, and the processor yields once before recording, so it must
            // be run to completion.
            Cyrotor.Coroutine.StartCoroutine(info.Process(received)).RunUntilIsFinished();
            Assert.Equal(new[] { "AssignPopulation 42" }, agency.Ran);
        }

        private class TestEmpire : Cyrotor.Unity.Game.Empire
        {
            public TestEmpire() : base("Empire#0", 0x3366CC)
            {
            }

            /// <summary>
            /// The base agencies are created first, then the PassAgency is added.
            /// </summary>
            protected override void CreateAgencies()
            {
                base.CreateAgencies();
                this.AddAgency(new PassAgency(this));
            }
        }

        /// <summary>
        /// The attribute ties OrderAssignPopulation to the name "AssignPopulation", which matches
        /// the prefix of the preprocessor and processor methods below.
        /// </summary>
        [OrderProcessor(typeof(OrderAssignPopulation), "AssignPopulation")]
        private class PassAgency : Agency
        {
            public PassAgency(Cyrotor.Unity.Game.Empire empire) : base(empire)
            {
            }

            public List<string> Ran { get; } = new List<string>();

            /// <summary>
            /// A pass yields a frame before recording, so Ran lists each pass only once it has
            /// resumed and finished.
            /// </summary>
            public IEnumerator Pass(string context, string name)
            {
                yield return null;
                this.Ran.Add(name);
            }

            protected override IEnumerator OnInitialize()
            {
                // The base initialization completes before any pass is registered on the empire.
                yield return base.OnInitialize();
                base.Empire.RegisterPass("GameClientState_Turn_End", "CityUnitHealthPerTurnGain", this.Pass, "ComputeCityDefensePoint");
                base.Empire.RegisterPass("GameClientState_Turn_End", "ComputeCityDefensePoint", this.Pass, "ComputeCityPopulation");
                base.Empire.RegisterPass("GameClientState_Turn_End", "ComputeCityPopulation", this.Pass, "CollectResources", "ComputeCityProduction");
                base.Empire.RegisterPass("GameClientState_Turn_End", "ComputeCityProduction", this.Pass, "CollectResources", "NotRegistered");
                base.Empire.RegisterPass("GameClientState_Turn_End", "CollectResources", this.Pass);
                base.Empire.RegisterPass("GameServerState_Turn_Begin", "DestroyRazedCities", this.Pass);
            }

            private bool AssignPopulationPreprocessor(OrderAssignPopulation order)
            {
                // Accepts only orders addressed to this agency's empire.
                return order.EmpireIndex == base.Empire.Index;
            }

            private IEnumerator AssignPopulationProcessor(OrderAssignPopulation order)
            {
                yield return null;
                this.Ran.Add("AssignPopulation " + (ulong)order.CityGuid);
            }
        }

        private class OtherAgency : Agency
        {
            public OtherAgency(Empire empire) : base(empire)
            {
            }
        }
    }
}
