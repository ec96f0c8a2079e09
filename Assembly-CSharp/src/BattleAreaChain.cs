/*
 * Builds an area by chaining positions outward from a start position. Each step adds the first
 * remaining position within the propagation distance of the last one added. Contains and
 * GetWorldPositions use only that stored list.
 */
using System;
using System.Collections.Generic;

using Cyrotor;

public class BattleAreaChain : IPathfindingArea, IWorldArea
{
	private readonly Int32 propagationDistance;

	private readonly List<WorldPosition> positions = new List<WorldPosition>();

	public BattleAreaChain(WorldPosition startPosition, IEnumerable<WorldPosition> interactivePositions, Int32 propagationDistance, WorldParameters worldParameters)
	{
		if (propagationDistance <= 0)
		{
			throw new ArgumentOutOfRangeException("propagationDistance");
		}

		this.propagationDistance = propagationDistance;

		this.positions.Add(startPosition);

		// With no candidates, the area holds only the start position.
		if (interactivePositions == null)
		{
			return;
		}

		WorldPosition currentPosition = startPosition;
		List<WorldPosition> remainingPositions = new List<WorldPosition>(interactivePositions);

		bool foundOne = true;
		// Example with distance 2: A lies 2 from start S, and B lies 4 from S but 2 from A. A is
		// added first, then B is reached from A. Positions never within reach of the chain's end
		// are left out.
		while (foundOne)
		{
			foundOne = false;
			for (Int32 i = 0; i < remainingPositions.Count; i++)
			{
				WorldPosition otherPosition = remainingPositions[i];
				// Distance wraps across columns when the world is cyclic.
				if (WorldPosition.GetDistance(currentPosition, otherPosition, worldParameters.IsCyclicWorld, worldParameters.Columns) <= this.propagationDistance)
				{
					this.positions.Add(otherPosition);
					remainingPositions.RemoveAt(i);
					currentPosition = otherPosition;
					foundOne = true;
					// Breaking out restarts the scan from index 0 around the new current position.
					break;
				}
			}
		}
	}

	public bool Contains(WorldPosition positionInWorldReference, WorldParameters worldParameters)
	{
        // A linear search of the list; worldParameters is not used.
        return this.positions.Contains(positionInWorldReference);
	}

	public WorldPosition[] GetWorldPositions(WorldParameters worldParameters)
	{
		return this.positions.ToArray();
	}

	public WorldPosition[] GetVirtualWorldPositions()
	{
		throw new NotImplementedException();
	}

	public bool Intersects(IWorldArea otherArea, WorldParameters worldParameters)
	{
		throw new NotImplementedException();
	}

	public bool IsAdjacent(IWorldArea otherArea, WorldParameters worldParameters)
	{
		throw new NotImplementedException();
	}
}
