/*
 * Holds a list of tile coordinates that may lie outside the world ("virtual"). GetWorldPositions
 * maps them through WorldPosition.GetValidPosition and drops the invalid ones. Grow builds a new
 * area from the tiles plus their neighbours. Intersects and IsAdjacent compare the normalized
 * tiles of both areas. Duplicates passed to the constructor are kept.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A set of world tiles that can grow ring by ring (cursors, resource highlights, deployment areas, searches).
/// </summary>
public class WorldArea : IWorldArea, IEnumerable<WorldPosition>
{
	public WorldArea()
	{
		this.WorldPositions = new List<WorldPosition>();
	}

	public WorldArea(IEnumerable<WorldPosition> worldPositions)
	{
		this.WorldPositions = new List<WorldPosition>(worldPositions);
	}

	public List<WorldPosition> WorldPositions { get; private set; }

	public int Size
	{
		get
		{
			return this.WorldPositions.Count;
		}
	}

	public bool Contains(WorldPosition worldPosition)
	{
		// Compares the stored coordinates as they are, without normalizing either side.
		return this.WorldPositions.Contains(worldPosition);
	}

	public bool Contains(WorldPosition positionInWorldReference, WorldParameters worldParameters)
	{
		// Only the queried position is normalized, so it matches stored tiles that are already in
		// world coordinates.
		return this.WorldPositions.Contains(WorldPosition.GetValidPosition(positionInWorldReference, worldParameters));
	}

	/// <summary>
	/// A new area: these tiles followed by their neighbours on the world that are not in it yet.
	/// </summary>
	public WorldArea Grow(WorldParameters worldParameters)
	{
		WorldArea grown = new WorldArea(this.WorldPositions);
		// Seeded with the current tiles, so Add's result tells whether a neighbour is new. The
		// grown list keeps the old tiles first and then the new ones in the order they were found.
		HashSet<WorldPosition> known = new HashSet<WorldPosition>(this.WorldPositions);
		foreach (WorldPosition position in this.WorldPositions)
		{
			// The offset table depends on row parity. Row 5 gives 5 & 1 = 1, the odd-row table,
			// and row 4 gives the even-row table.
			int[][] offsets = WorldPosition.NeighborOffsets[position.Row & 1];
			for (int facing = 0; facing < offsets.Length; facing++)
			{
				WorldPosition neighbour = WorldPosition.GetValidPosition(new WorldPosition(position.Row + offsets[facing][0], position.Column + offsets[facing][1]), worldParameters);
				// Neighbours that normalize to an invalid position are dropped, and each new tile
				// is added once.
				if (neighbour.IsValid && known.Add(neighbour))
				{
					grown.WorldPositions.Add(neighbour);
				}
			}
		}

		return grown;
	}

	public WorldPosition[] GetWorldPositions(WorldParameters worldParameters)
	{
		List<WorldPosition> positions = new List<WorldPosition>(this.WorldPositions.Count);
		foreach (WorldPosition position in this.WorldPositions)
		{
			WorldPosition valid = WorldPosition.GetValidPosition(position, worldParameters);
			if (valid.IsValid)
			{
				positions.Add(valid);
			}
		}

		return positions.ToArray();
	}

	public WorldPosition[] GetVirtualWorldPositions()
	{
		// Returns the raw coordinates, including any outside the world.
		return this.WorldPositions.ToArray();
	}

	public bool Intersects(IWorldArea otherArea, WorldParameters worldParameters)
	{
		HashSet<WorldPosition> mine = new HashSet<WorldPosition>(this.GetWorldPositions(worldParameters));
		return mine.Overlaps(otherArea.GetWorldPositions(worldParameters));
	}

	public bool IsAdjacent(IWorldArea otherArea, WorldParameters worldParameters)
	{
		HashSet<WorldPosition> others = new HashSet<WorldPosition>(otherArea.GetWorldPositions(worldParameters));
		// Grow keeps the area's own tiles, so overlapping areas also count as adjacent.
		foreach (WorldPosition position in this.Grow(worldParameters).WorldPositions)
		{
			if (others.Contains(position))
			{
				return true;
			}
		}

		return false;
	}

	public IEnumerator<WorldPosition> GetEnumerator()
	{
		return this.WorldPositions.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.GetEnumerator();
	}
}
