/*
 * Declares a service contract that answers region-level questions for an AI about an empire: which
 * positions in a region it knows or does not know, which regions are connected or neighbouring,
 * how far a region is explored, and whether it is colonized or pacified. It also names regions
 * that are candidates for colonization. The same object is registered as a service and acts as an
 * evaluation helper over Region. Lists come back through out parameters, and the Try methods also
 * report through their bool return.
 */
using System.Collections.Generic;

public interface IWorldAtlasAIHelper : Cyrotor.Unity.Framework.IService, Cyrotor.Unity.AI.IAIEvaluationHelper<Region>
{
	void ComputeListOfUnknownPositionInRegion(Empire empire, Region region, out List<WorldPosition> listOfUnknowPosition);

	void ComputeListOfKnownPositionInRegion(Empire empire, Region region, out List<WorldPosition> listOfKnownPosition);

	/// <summary>
	/// The match predicate is optional and defaults to null.
	/// </summary>
	void ComputeConnectedRegion(Empire empire, out List<int> connectedRegions, System.Func<Region, bool> match = null);

	void ComputeNeighbourRegions(Region region, out List<Region> neighbourRegions);

	/// <summary>
	/// Works on region indexes instead of Region objects and returns neighbour indexes.
	/// </summary>
	void ComputeNeighbourRegions(int regionIndex, out List<int> neighbourRegions);

	void ComputeRegionCandidateToColonization(Empire empire, out List<int> listOfRegionToPacify);

	float GetRegionExplorationRatio(Empire empire, Region region);

	bool IsRegionExplored(Empire empire, Region region, float explorationRatioToReach);

	bool IsRegionExploredBySomeone(Region region, float explorationRatioToReach);

	bool IsRegionColonized(Empire empire, Region region);

	bool IsRegionColonizedBySomeone(Region region);

	bool IsRegionPacified(Empire empire, Region region);

	Cyrotor.StaticString GetRegionBiome(Region region);

	void RefreshColonizationPreference(Empire empire, Region region, float preference);

	bool TryGetRandomPositionInRegion(Region region, out WorldPosition positionTarget);

	bool TryGetUnknownRegion(Empire empire, float explorationRatioToReach, out List<int> listOfRegionUnknown);

	bool TryGetUncolonizedRegion(Empire empire, float explorationRatioToReach, out List<int> listOfRegionUncolonized);
}
