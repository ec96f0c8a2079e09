using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

namespace Cyrotor.Unity.AI
{
    /// <summary>
    /// Scores candidates and sorts them, best first. A candidate's score is the sum, over its AI parameters (from the
    /// evaluation helper) whose names are registered outputs, of the parameter's value in the context simulation object
    /// times the context modifier of that name (1 without a modifier function); the score transfer function, when
    /// there is one, then maps the sum. A candidate whose AI prerequisites fail in the context is left out.
    /// </summary>
    public class DecisionMaker<T>
    {
        private readonly IAIEvaluationHelper<T> evaluationHelper;

        private readonly InterpreterContext interpreterContext;

        private readonly Func<T, StaticString, float> contextModifier;

        private readonly Func<T, float, float> scoreTransferFunction;

        private readonly List<StaticString> outputs = new List<StaticString>();

        /// <summary>
        /// The AI parameters read for each candidate, which stand in for the helper's until they are cleared.
        /// </summary>
        private readonly Dictionary<T, IAIParameter[]> aiParametersOverrides = new Dictionary<T, IAIParameter[]>();

        public DecisionMaker(IAIEvaluationHelper<T> evaluationHelper, SimulationObject context, Func<T, StaticString, float> contextModifier, Func<T, float, float> scoreTransferFunction)
        {
            if (evaluationHelper == null)
            {
                throw new ArgumentNullException("evaluationHelper");
            }

            this.evaluationHelper = evaluationHelper;
            this.interpreterContext = new InterpreterContext(context);
            this.contextModifier = contextModifier;
            this.scoreTransferFunction = scoreTransferFunction;
        }

        public void RegisterOutput(string outputName)
        {
            if (!this.outputs.Contains(outputName))
            {
                this.outputs.Add(outputName);
            }
        }

        public void UnregisterAllOutput()
        {
            this.outputs.Clear();
        }

        public void ClearAIParametersOverrides()
        {
            this.aiParametersOverrides.Clear();
        }

        /// <summary>
        /// Scores the candidates and returns them sorted by score, highest first (equal scores keep their order).
        /// </summary>
        public Decision[] EvaluateDecisions(T[] elements)
        {
            List<Decision> decisions = new List<Decision>();
            if (elements == null)
            {
                return decisions.ToArray();
            }

            foreach (T element in elements)
            {
                Prerequisite[] prerequisites;
                if (element == null || (this.evaluationHelper.TryGetAIPrerequisites(element, out prerequisites) && prerequisites != null && !Array.TrueForAll(prerequisites, prerequisite => prerequisite.Check(this.interpreterContext))))
                {
                    continue;
                }

                float score = this.Score(element);
                if (this.scoreTransferFunction != null)
                {
                    score = this.scoreTransferFunction(element, score);
                }

                decisions.Add(new Decision(element, score));
            }

            return decisions.OrderByDescending(decision => decision.Score).ToArray();
        }

        private float Score(T element)
        {
            IAIParameter[] parameters;
            if (!this.aiParametersOverrides.TryGetValue(element, out parameters))
            {
                if (!this.evaluationHelper.TryGetAIParameters(element, out parameters))
                {
                    parameters = new IAIParameter[0];
                }

                this.aiParametersOverrides[element] = parameters;
            }

            float score = 0f;
            foreach (IAIParameter parameter in parameters)
            {
                if (parameter == null || !this.outputs.Contains(parameter.Name))
                {
                    continue;
                }

                float weight = this.contextModifier == null ? 1f : this.contextModifier(element, parameter.Name);
                score += parameter.GetValue(this.interpreterContext) * weight;
            }

            return score;
        }
    }
}
