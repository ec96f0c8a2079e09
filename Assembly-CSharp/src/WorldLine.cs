using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;

/// <summary>
/// Straight row of hexes starting at a position and running in one direction for a fixed number of
/// cells.
/// </summary>
public class WorldLine : IPathfindingArea, IWorldArea
{
	public WorldLine(WorldPosition startPosition, int lenght, WorldOrientation direction) {
		if (startPosition.IsValid == false)
		{
			throw new System.ArgumentException("The center position must be a valid position.", "center");
		}
		if (direction == WorldOrientation.Undefined)
		{
			throw new System.ArgumentException("The orientation must be defined.", "orientation");
		}

		this.direction = direction;
		// The length is not checked; a negative value makes the list capacity below throw.
		this.lenght = lenght;
		this.startPosition = startPosition;
		this.transform = new WorldTransform(this.startPosition, this.direction);
	}

	/// <summary>
	/// Determines whether the area contains the specified position.
	/// </summary>
	public bool Contains(WorldPosition positionInWorldReference, WorldParameters worldParameters)
	{
		// Get the valid position into the new reference
		WorldPosition localPosition = this.transform.WorldToLocal(positionInWorldReference);
		return localPosition.Row == 0 && localPosition.Column >= 0 && localPosition.Column < lenght;
	}

	/// <summary>
	/// Gets the coordinates of all the WorldPosition 
	/// </summary>
	public WorldPosition[] GetWorldPositions(WorldParameters worldParameters)
	{
		var result = new List<WorldPosition>(lenght);
		for (int row = 0; row < lenght; ++row)
		{
			// Cells that fall off the map are wrapped or rejected by GetValidPosition, so the
			// result can be shorter than the length.
			WorldPosition wp = WorldPosition.GetValidPosition(this.transform.LocalToWorld(new WorldPosition(0, row)), worldParameters);
			if (wp.IsValid)
				result.Add(wp);
		}
		return result.ToArray();
	}

	/// <summary>
	/// Gets the cells of the line as laid out from the start, before they are wrapped onto the map.
	/// </summary>
	public WorldPosition[] GetVirtualWorldPositions()
	{
		WorldPosition[] result = new WorldPosition[this.lenght];
		for (int row = 0; row < this.lenght; ++row)
		{
			result[row] = this.transform.LocalToWorld(new WorldPosition(0, row));
		}
		return result;
	}

	/// <summary>
	/// Two areas intersect when they share at least one valid cell.
	/// </summary>
	public bool Intersects(IWorldArea otherArea, WorldParameters worldParameters)
	{
		return this.GetWorldPositions(worldParameters).Intersect(otherArea.GetWorldPositions(worldParameters)).Any();
	}

	/// <summary>
	/// Two areas are adjacent when they share no cell and a cell of one neighbours a cell of the other.
	/// </summary>
	public bool IsAdjacent(IWorldArea otherArea, WorldParameters worldParameters)
	{
		WorldPosition[] others = otherArea.GetWorldPositions(worldParameters);
		WorldPosition[] own = this.GetWorldPositions(worldParameters);
		return !own.Intersect(others).Any() && own.Any((WorldPosition position) => position.GetNeighbours(worldParameters).Intersect(others).Any());
	}

	private readonly WorldPosition startPosition;
	private readonly WorldOrientation direction;
	private readonly int lenght;
	private WorldTransform transform;
}
