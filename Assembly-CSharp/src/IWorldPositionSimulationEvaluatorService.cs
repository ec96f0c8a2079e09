/*
 * Service contract that evaluates resource values at world positions and reports evaluation times
 * overall, for empires and for regions. Its region and resource queries fill caller-supplied
 * arrays instead of returning new ones.
 */
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;

public interface IWorldPositionSimulationEvaluatorService : IService
{
	void EvaluateWorldPositions(WorldPosition[] worldPositions, int worldPositionCountAsked, float[] resourceValues);

	EvaluationTime GetLastEmpireUpdateTime();

	void GetLastRegionUpdateTime(short[] regionIndexes, EvaluationTime[] lastUpdateTimes);

	bool GetIfSomethingChangedOnRegion(short[] regionIndexes, EvaluationTime[] lastUpdateTimes);

	EvaluationTime GetOverallUpdateTime();

	Cyrotor.StaticString[] GetWorldPositionResourceNames();
}
