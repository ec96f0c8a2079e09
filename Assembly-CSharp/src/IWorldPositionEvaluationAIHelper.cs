/*
 * Service contract that scores world positions for an AI, either colonization candidates passed in
 * by the caller or expansion sites around a city. It also offers geometric helpers: a barycenter,
 * the farthest or closest position to an origin, and a range test. It doubles as an evaluation
 * helper over WorldPositionScore.
 */
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public interface IWorldPositionEvaluationAIHelper : IAIEvaluationHelper<WorldPositionScore>, IService
{
	void ComputeBarycenter(WorldPosition[] listOfPosition, out WorldPosition barycenter);

	void ComputeFarestPositionInList(WorldPosition[] listOfPosition, WorldPosition origin, out WorldPosition final);

	void ComputeClosestPositionInList(WorldPosition[] listOfPosition, WorldPosition origin, out WorldPosition final);

	SimulationObject GetEmpireCityProxy(Empire empire);

	WorldPositionScore[] GetWorldPositionColonizationScore(Empire empire, WorldPosition[] listOfPositionCandidate);

	WorldPositionScore[] GetWorldPositionExpansionScore(Empire empire, City city);

	bool IsPositionInRange(WorldPosition origin, WorldPosition destination, int range);
}
