using Cyrotor.Unity.Simulation.Advanced;

namespace Cyrotor.Unity.AI
{
    /// <summary>
    /// Gives the AI parameters (named scores) and the AI prerequisites of the elements a <see cref="DecisionMaker{T}"/>
    /// weighs.
    /// </summary>
    public interface IAIEvaluationHelper<T>
    {
        bool TryGetAIParameters(T element, out IAIParameter[] aiParameters);

        bool TryGetAIPrerequisites(T element, out Prerequisite[] aiPrerequisites);
    }
}
