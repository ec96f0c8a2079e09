/*
 * Unit tests that drive the AI library directly, with no running game. They cover a behaviour tree
 * built from scripted leaves, a decision maker fed by a fixed evaluation helper, an AMAS whose
 * definitions are written as database XML into a temporary folder, and a blackboard whose messages
 * are counted down, cancelled and round-tripped through XML. Step and Helper script what the tree
 * and the decision maker see. City and Evaluate build simulation objects and push an AMAS through
 * initialize, load, reset and run. CitiesFoodAgent is the agent class that the test XML names by
 * its assembly-qualified type.
 */
using System.IO;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.AI.Amas.Simulation;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The framework's AI library: behaviour trees, the decision maker, the AMAS and the blackboard.
    /// </summary>
    public class AILibraryTests
    {
        [Fact]
        public void BehaviourTree_SequenceStopsAtAFailureSelectorAtASuccessAndARunningNodeGoesOnNextTick()
        {
            // Tick one: the first sequence runs first (Success) and then failing (Failure), so it
            // fails; the selector moves to the second sequence, where waiting answers Running.
            // Tick two resumes there: waiting and last succeed. That gives the expected counts 1,
            // 1, 2, 1.
            Step first = new Step(State.Success), failing = new Step(State.Failure);
            Step waiting = new Step(State.Running, State.Success), last = new Step(State.Success);
            BehaviourTreeNode_Selector definition = new BehaviourTreeNode_Selector
            {
                Children = new BehaviourTreeNode[]
                {
                    new BehaviourTreeNode_Sequence { Children = new BehaviourTreeNode[] { first, failing } },
                    new BehaviourTreeNode_Sequence { Children = new BehaviourTreeNode[] { waiting, last } },
                },
            };
            BehaviourTree tree = new BehaviourTree(definition, true);

            Assert.Equal(State.Running, tree.Execute());
            Assert.Equal(State.Success, tree.Execute());
            // Counts are read from the leaves found under tree.Root. The assertion that the
            // definition's own first leaf stays at 0 expects the tree, built with true, to run
            // nodes other than the definition's.
            Step[] steps = ((BehaviourTreeNode_Controller)tree.Root).Children.SelectMany(child => ((BehaviourTreeNode_Controller)child).Children).Cast<Step>().ToArray();
            Assert.Equal(new[] { 1, 1, 2, 1 }, steps.Select(step => step.Executions));
            Assert.Equal(0, first.Executions);

            // The loop's child answers Success, Success, Failure. Each success is expected to
            // leave the loop Running, and the first failure ends it with Failure.
            BehaviourTree loop = new BehaviourTree(new BehaviourTreeNode_Loop { Children = new BehaviourTreeNode[] { new Step(State.Success, State.Success, State.Failure) } }, false);
            Assert.Equal(new[] { State.Running, State.Running, State.Failure }, new[] { loop.Execute(), loop.Execute(), loop.Execute() });
        }

        [Fact]
        public void DecisionMaker_OrdersCandidatesByTheirWeightedRegisteredOutputsAndLeavesOutFailedPrerequisites()
        {
            Helper helper = new Helper();
            // Every parameter is weighted 2 and every final score gets 1 added. Only Food is
            // registered, so A scores 1*2+1 = 3 (its Gold is left out) and B scores 3*2+1 = 7.
            // Blocked is expected to drop out because its prerequisite fails on this context.
            DecisionMaker<string> decisionMaker = new DecisionMaker<string>(helper, new SimulationObject("Context"), (element, name) => 2f, (element, score) => score + 1f);
            decisionMaker.RegisterOutput("Food");

            Decision[] decisions = decisionMaker.EvaluateDecisions(new[] { "A", "B", "Blocked" });

            Assert.Equal(new object[] { "B", "A" }, decisions.Select(decision => decision.Element));
            Assert.Equal(new[] { 7f, 3f }, decisions.Select(decision => decision.Score));
        }

        [Fact]
        public void Amas_AgentGroupsComputeTheirValuesFromTheirContextsAndTheAmasFromItsChildren()
        {
            // Each datatable file is named after the full name of its definition type and placed
            // under Databases in a fresh temporary folder, which Databases.Load then reads.
            string data = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(data, "Databases"));
            File.WriteAllText(Path.Combine(data, "Databases", "Cyrotor.Unity.AI.Amas.AgentDefinition.xml"), "<Datatable>"
                + "<SimulationAgent Name=\"TestFood\" PropertyName=\"FoodPopulation\" MaximumPropertyName=\"Population\" CurveReference=\"TestFalling\"/>"
                + "<PopulationReferenceTurnCountAgent Name=\"TestTurns\"><PopulationReference>$(Population)</PopulationReference></PopulationReferenceTurnCountAgent>"
                + "<AgentDefinition Name=\"TestCitiesFood\" ValueMax=\"100\" AssemblyQualifiedName=\"" + typeof(CitiesFoodAgent).AssemblyQualifiedName + "\"/></Datatable>");
            File.WriteAllText(Path.Combine(data, "Databases", "Cyrotor.Unity.AI.Amas.AgentGroupDefinition.xml"), "<Datatable>"
                + "<AmasDefinition Name=\"TestAmas\"><Agent>TestCitiesFood</Agent></AmasDefinition>"
                + "<AgentGroupDefinition Name=\"TestCity\"><Agent>TestFood</Agent></AgentGroupDefinition></Datatable>");
            File.WriteAllText(Path.Combine(data, "Databases", "Cyrotor.Unity.AI.Amas.CriticityCurveDefinition.xml"), "<Datatable>"
                + "<CriticityCurveDefinition Name=\"TestFalling\"><Key X=\"0\" Y=\"1\"/><Key X=\"1\" Y=\"0\"/></CriticityCurveDefinition></Datatable>");
            Databases.Load(data);
            // The $(Population) reference in TestTurns is expected to be parsed into interpreter
            // tokens on load.
            Assert.NotNull(((PopulationReferenceTurnCountAgentDefinition)Databases.GetDatabase<AgentDefinition>().GetValue("TestTurns")).InterpreterTokensValue);
            IDatabase<AgentGroupDefinition> groups = Databases.GetDatabase<AgentGroupDefinition>();
            SimulationObjectWrapper city1 = City(8f, 2f), city2 = City(4f, 4f);

            Amas amas = new Amas((AmasDefinition)groups.GetValue("TestAmas"), "player");
            amas.AddChild(groups.GetValue("TestCity"), city1);
            amas.AddChild(groups.GetValue("TestCity"), city2);
            Evaluate(amas);

            SimulationNormalizedAgent food1 = (SimulationNormalizedAgent)amas.Children[0].GetAgent("TestFood");
            // City1 has food 2 of population 8, so its normalized value is 0.25. On the falling
            // curve from (0,1) to (1,0), that gives criticity 0.75.
            Assert.Equal(0.25f, food1.Value, 3);
            Assert.Equal(2f, food1.UnnormalizedValue, 3);
            Assert.Equal(0.75f, food1.CriticityMax.Intensity, 3);
            // The AMAS agent sums the raw food of both cities: 2 + 4 = 6. After city2 is removed
            // and the AMAS is run again, only 2 remains.
            Assert.Equal(6f, amas.GetAgent("TestCitiesFood").Value, 3);

            amas.RemoveChild(city2);
            Evaluate(amas);
            Assert.Equal(2f, amas.GetAgent("TestCitiesFood").Value, 3);
        }

        [Fact]
        public void Blackboard_AddsFindsCancelsAndTimesOutMessages()
        {
            Blackboard blackboard = new Blackboard();
            // A time-out of 1 must survive one Update. A time-out of -1 is expected never to
            // lapse, and kept is still there at the end.
            AmasEmpireDataMessage message = new AmasEmpireDataMessage { TimeOut = 1 };
            AmasEmpireDataMessage kept = new AmasEmpireDataMessage { TimeOut = -1 };
            ulong id = blackboard.AddMessage(message);
            blackboard.AddMessage(kept);

            Assert.Same(message, blackboard.GetMessage(id));
            Assert.Equal(new[] { message, kept }, blackboard.GetMessages<AmasEmpireDataMessage>(BlackboardLayerID.Empire));
            // Both messages are expected on the Empire layer and none on the City layer.
            Assert.Empty(blackboard.GetMessages<AmasEmpireDataMessage>(BlackboardLayerID.City));
            blackboard.Update();
            Assert.Same(message, blackboard.GetMessage(id));

            // A cancelled message stays readable until the next Update removes it. After that,
            // cancelling it again returns false.
            Assert.True(blackboard.CancelMessage(message));
            Assert.Equal(BlackboardMessage.StateValue.Message_Canceled, message.State);
            blackboard.Update();
            Assert.Null(blackboard.GetMessage(id));
            Assert.False(blackboard.CancelMessage(message));
            Assert.Same(kept, blackboard.GetMessages<AmasEmpireDataMessage>(BlackboardLayerID.Empire).Single());

            kept.ResearchWeights = new[] { 0.5f, 2f };
            MemoryStream stream = new MemoryStream();
            using (Cyrotor.Xml.XmlWriter writer = Cyrotor.Xml.XmlWriter.Create(stream))
            {
                writer.WriteElementSerializable("Message", ref kept);
            }

            stream.Position = 0;
            AmasEmpireDataMessage read = Cyrotor.Xml.XmlReader.Create(stream).ReadElementSerializable<AmasEmpireDataMessage>("Message");
            Blackboard loaded = new Blackboard();
            // Adding the read copy to a fresh blackboard is expected to keep its saved ID, and the
            // next new message then gets that ID + 1.
            Assert.Equal(kept.ID, loaded.AddMessage(read));
            // The time-out of -1 and both research weights are expected to survive the XML round
            // trip.
            Assert.Equal(new[] { -1f, 0.5f, 2f }, new[] { (float)read.TimeOut }.Concat(read.ResearchWeights));
            Assert.Equal(kept.ID + 1, loaded.AddMessage(new AmasEmpireDataMessage()));
        }

        private static SimulationObjectWrapper City(float population, float foodPopulation)
        {
            SimulationObjectWrapper city = new SimulationObjectWrapper("City");
            city.SetPropertyBaseValue("Population", population);
            city.SetPropertyBaseValue("FoodPopulation", foodPopulation);
            // Refresh runs after the base values are set, so the agents read the new Population
            // and FoodPopulation.
            city.Refresh();
            return city;
        }

        private static void Evaluate(Amas amas)
        {
            // Initialize and Load are coroutines run to the end before Reset and Run. The test
            // calls this again after RemoveChild so the values are computed without the removed
            // city.
            new Coroutine(amas.Initialize()).RunUntilIsFinished();
            new Coroutine(amas.Load()).RunUntilIsFinished();
            amas.Reset();
            amas.Run();
        }

        /// <summary>
        /// A leaf that answers its states in turn (the last one from then on).
        /// </summary>
        private class Step : BehaviourTreeNode
        {
            private readonly State[] answers;

            public Step(params State[] answers)
            {
                this.answers = answers;
            }

            public int Executions { get; private set; }

            public override State Execute(BehaviourTree behaviourTree, params object[] parameters)
            {
                // The post-increment reads the current count before raising it, and the index is
                // clamped to the last answer. For example, Step(Running, Success) answers Running,
                // then Success on every later call.
                return this.answers[System.Math.Min(this.Executions++, this.answers.Length - 1)];
            }
        }

        /// <summary>
        /// Scores A {Food 1, Gold 5}, B {Food 3}; "Blocked" has a prerequisite that the context fails.
        /// </summary>
        private class Helper : IAIEvaluationHelper<string>
        {
            public bool TryGetAIParameters(string element, out IAIParameter[] aiParameters)
            {
                // Any element other than "A", including "Blocked", gets Food 3.
                aiParameters = element == "A"
                    ? new IAIParameter[] { new AIParameterDefinition { Name = "Food", Value = 1f }, new AIParameterDefinition { Name = "Gold", Value = 5f } }
                    : new IAIParameter[] { new AIParameterDefinition { Name = "Food", Value = 3f } };
                return true;
            }

            public bool TryGetAIPrerequisites(string element, out Prerequisite[] aiPrerequisites)
            {
                // Only "Blocked" gets prerequisites, and true is returned only when some were set.
                aiPrerequisites = element == "Blocked" ? new Prerequisite[] { new PathPrerequisite { XmlSerializablePath = "ClassCity" } } : null;
                return aiPrerequisites != null;
            }
        }
    }

    /// <summary>
    /// The food population of the cities that the path from the AMAS reaches (an agent class named in test data).
    /// </summary>
    public class CitiesFoodAgent : Agent
    {
        protected override void ComputeValue()
        {
            base.ComputeValue();
            // The path is followed from this agent's parent group (the AMAS) to each TestCity
            // group, and the TestFood agent is taken from each one.
            Agent[] agents = new AgentGroupPath("TestAmas/TestCity").GetValidatedAgent(this.ParentGroup, "TestFood");
            // The unnormalized values (the cities' raw food populations) are summed, not the
            // 0-to-1 normalized values.
            this.Value = agents.Sum(agent => ((SimulationNormalizedAgent)agent).UnnormalizedValue);
        }
    }
}
