using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Xml;

/// <summary>
/// Hex area fanning out from a center up to a radius, spanning one orientation step on each side of
/// the given orientation.
/// </summary>
public class WorldCone : IPathfindingArea, IWorldArea
{
	public WorldCone(WorldPosition center, int radius, WorldOrientation orientation)
	{
		if (center.IsValid == false)
		{
			throw new System.ArgumentException("The center position must be a valid position.", "center");
		}
		if (radius < 0)
		{
			throw new System.ArgumentOutOfRangeException("radius");
		}
		if (orientation == WorldOrientation.Undefined)
		{
			throw new System.ArgumentException("The orientation must be defined.", "orientation");
		}

		this.center = center;
		this.radius = radius;
		this.orientation = orientation;
		// The two edge transforms are the orientation rotated one step each way; a position lies
		// inside when it sits on the correct side of both edges.
		this.worldTransformMinAngle = new WorldTransform(this.center, orientation.Rotate(-1));
		this.worldTransformMaxAngle = new WorldTransform(this.center, orientation.Rotate(1));
	}
	
	public bool Contains(WorldPosition positionInWorldReference, WorldParameters worldParameters)
	{
		//testing cyclicity of the map
		if (WorldPosition.GetDistance(this.center, positionInWorldReference, worldParameters.IsCyclicWorld, worldParameters.Columns) > this.radius)
			return (false);
		
		// Get the valid position into the new reference
		// Check the V position compared to the template
		short minX = this.worldTransformMinAngle.WorldToLocal(positionInWorldReference).Row;
		short maxX = this.worldTransformMaxAngle.WorldToLocal(positionInWorldReference).Row;
		if (minX >= 0 && maxX <= 0)
		{
			return (true);
		}
		
		//If it's the first time, and our code doesn't see the other cyclic side of the pattern, checking again
		if (worldParameters.IsCyclicWorld)
		{
			// When the column gap exceeds the radius, the point can only be in range across the
			// wrap, so the cone is re-tested from a center moved one map width towards the point.
			if(Mathf.Abs(this.center.Column - positionInWorldReference.Column) > this.radius)
			{
				int columnShift = this.center.Column > positionInWorldReference.Column ? -worldParameters.Columns : worldParameters.Columns;
				WorldPosition newCenter = new WorldPosition (this.center.Row, this.center.Column + columnShift);
				WorldTransform tempWorldTransformMinAngle = new WorldTransform (newCenter, orientation.Rotate (-1));
				WorldTransform tempWorldTransformMaxAngle = new WorldTransform (newCenter, orientation.Rotate (1));
				short tempMinX = tempWorldTransformMinAngle.WorldToLocal (positionInWorldReference).Row;
				short tempMaxX = tempWorldTransformMaxAngle.WorldToLocal (positionInWorldReference).Row;
				
				// Check the V position compared to the template
				if (tempMinX >= 0 && tempMaxX <= 0) {
					return (true);
				}
			}
		}
		return (false);
	}
	
	public WorldPosition[] GetWorldPositions(WorldParameters worldParameters)
	{
		//Get the position of the Rect encompassing the cone
		List<WorldPosition> result = new List<WorldPosition>();
		short dim = (short)this.radius;
		// Candidates come from a square of the radius on every side, filtered through Contains;
		// positions outside the cone but inside the square are dropped.
		WorldRect worldRect = new WorldRect(this.center, WorldOrientation.East, dim, dim, dim, dim, worldParameters);
		var potentialResults = worldRect.GetWorldPositions(worldParameters);
		
		//Testing the position in the rect
		for (int mydex = 0; mydex < potentialResults.Length; ++mydex)
		{
			// Get the world position
			if (this.Contains(potentialResults[mydex], worldParameters))
			{
				result.Add(potentialResults[mydex]);
			}
		}
		return result.ToArray();
	}

	/// <summary>
	/// Gets the cells of the cone around its center as they lie before being wrapped onto the map.
	/// </summary>
	public WorldPosition[] GetVirtualWorldPositions()
	{
		List<WorldPosition> result = new List<WorldPosition>();
		for (int row = this.center.Row - this.radius; row <= this.center.Row + this.radius; ++row)
		{
			for (int column = this.center.Column - this.radius; column <= this.center.Column + this.radius; ++column)
			{
				WorldPosition position = new WorldPosition(row, column);
				if (WorldPosition.GetDistance(this.center, position, false, 0) <= this.radius && this.worldTransformMinAngle.WorldToLocal(position).Row >= 0 && this.worldTransformMaxAngle.WorldToLocal(position).Row <= 0)
				{
					result.Add(position);
				}
			}
		}
		return result.ToArray();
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
	
	private readonly WorldPosition center;
	private readonly int radius;
	private readonly WorldOrientation orientation;
	private WorldTransform worldTransformMinAngle;
	private WorldTransform worldTransformMaxAngle;
	
}
