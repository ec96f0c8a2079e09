/*
 * A circular set of tiles: every position whose WorldPosition.GetDistance from the center is at
 * most the radius, with distance wrapping across columns when the world is cyclic. Containment,
 * intersection and adjacency are handled only against other WorldCircles; any other area type
 * throws NotImplementedException. Tile lists come from a bounding WorldRect, filtered by the
 * circle test and mapped to valid map positions.
 */
using System;
using System.Collections.Generic;

public class WorldCircle : IPathfindingArea, IWorldArea
{
    public WorldCircle(WorldPosition center, int radius)
    {
        if (!center.IsValid)
        {
            throw new ArgumentException("The center position must be a valid position.");
        }

        if (radius < 0)
        {
            throw new ArgumentOutOfRangeException("radius");
        }

        this.center = center;
        this.radius = radius;
    }

    public bool Contains(WorldPosition positionInWorldReference, WorldParameters worldParameters)
    {
        // The boundary is inclusive: radius 0 contains only the center.
        return WorldPosition.GetDistance(this.center, positionInWorldReference, worldParameters.IsCyclicWorld, worldParameters.Columns) <= this.radius;
    }

    public bool Contains(IWorldArea otherArea, WorldParameters worldParameters)
    {
        if (otherArea is WorldCircle)
        {
            WorldCircle worldCircle = otherArea as WorldCircle;
            // Example: centers 2 apart, other radius 1, this radius 3 gives 2 + 1 <= 3, so it is
            // contained.
            return WorldPosition.GetDistance(this.center, worldCircle.center, worldParameters.IsCyclicWorld, worldParameters.Columns) + worldCircle.radius <= this.radius;
        }

        throw new NotImplementedException();
    }

    public WorldPosition[] GetWorldPositions(WorldParameters worldParameters)
    {
        List<WorldPosition> circlePositions = new List<WorldPosition>();
       
        short value = (short)this.radius;

        // The same radius is passed as all four extents of the rectangle around the center; its
        // positions are then trimmed to the circle by Contains.
        WorldRect worldRect = new WorldRect(center, WorldOrientation.East, value, value, value, value, worldParameters);
        WorldPosition[] positions = worldRect.GetWorldPositions(worldParameters);
        for (var position = 0; position < positions.Length; position++)
        {
            if (this.Contains(positions[position], worldParameters))
            {
                // Contained positions are converted by GetValidPosition, and any that come back
                // invalid are dropped.
                WorldPosition validPosition = WorldPosition.GetValidPosition(positions[position], worldParameters);
                if (validPosition.IsValid)
                {
                    circlePositions.Add(validPosition);
                }
            }
        }

        return circlePositions.ToArray();
    }

    public WorldPosition[] GetVirtualWorldPositions()
    {
        throw new NotImplementedException();
    }

    public bool Intersects(IWorldArea otherArea, WorldParameters worldParameters)
    {
        if (otherArea is WorldCircle)
        {
            WorldCircle worldCircle = otherArea as WorldCircle;
            // Circles overlap or touch when the center distance is at most the sum of the radii.
            return WorldPosition.GetDistance(this.center, worldCircle.center, worldParameters.IsCyclicWorld, worldParameters.Columns) <= worldCircle.radius + this.radius;
        }

        throw new NotImplementedException();
    }

    public bool IsAdjacent(IWorldArea otherArea, WorldParameters worldParameters)
    {
        if (otherArea is WorldCircle)
        {
            WorldCircle worldCircle = otherArea as WorldCircle;
            // Example: radii 1 and 2 are adjacent only when the centers are exactly 4 apart; at 3
            // apart they intersect instead.
            return WorldPosition.GetDistance(this.center, worldCircle.center, worldParameters.IsCyclicWorld, worldParameters.Columns) == worldCircle.radius + this.radius + 1;
        }

        throw new NotImplementedException();
    }

    public override string ToString()
    {
        return string.Format("WorldCircle center={0} radius={1}.", this.center, this.radius);
    }

    private readonly WorldPosition center;
    private readonly int radius;
}
