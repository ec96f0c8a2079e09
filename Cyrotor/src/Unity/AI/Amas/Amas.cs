using System;

namespace Cyrotor.Unity.AI.Amas
{
    /// <summary>
    /// An adaptive multi-agent system: the root agent group, about the AI player (or any context), whose agents are
    /// evaluated by passes. Reset starts an evaluation, Run makes the passes.
    /// </summary>
    public class Amas : AgentGroup
    {
        public Amas(AmasDefinition amasDefinition, object contextObject)
            : base(amasDefinition, contextObject, null)
        {
        }

        public AmasDefinition AmasDefinition
        {
            get { return (AmasDefinition)this.AgentGroupDefinition; }
        }

        /// <summary>
        /// Runs the passes of the definition.
        /// </summary>
        public void Run()
        {
            this.Run(-1);
        }

        /// <summary>
        /// Runs that many passes (the definition's number when negative).
        /// </summary>
        public void Run(int iterations)
        {
            int passes = iterations < 0 ? this.AmasDefinition.Iterations : iterations;
            for (int pass = 0; pass < passes; pass++)
            {
                this.ComputeValues();
            }
        }

        /// <summary>
        /// Self-test of the adaptive value tracker that AMAS agents use to find a value from "too high"/"too low"
        /// feedback alone: the step grows while the feedback keeps its direction and shrinks when it turns. Logs how
        /// many steps it took to reach a random target within 0.001.
        /// </summary>
        public static void TestAVT()
        {
            float target = UnityEngine.Random.Range(0f, 1f);
            float value = 0.5f;
            float step = 0.1f;
            int direction = 0;
            int steps = 0;
            while (System.Math.Abs(value - target) > 0.001f && steps < 1000)
            {
                int feedback = value < target ? 1 : -1;
                step = direction == 0 || feedback == direction ? step * 2f : step / 3f;
                direction = feedback;
                value += feedback * step;
                steps++;
            }

            Diagnostics.Diagnostics.Log("[Amas] AVT: target {0:0.000} reached as {1:0.000} in {2} steps.", target, value, steps);
        }
    }
}
