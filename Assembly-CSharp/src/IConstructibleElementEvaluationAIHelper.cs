using Cyrotor.Unity.AI;
using Cyrotor.Unity.Framework;

/// <summary>
/// The AI service that answers the AI parameters and prerequisites of the constructible elements.
/// </summary>
public interface IConstructibleElementEvaluationAIHelper : IAIEvaluationHelper<ConstructibleElement>, IService
{
}
