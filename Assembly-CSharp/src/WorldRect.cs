/*
 * Represents a rectangle of tiles held in its own local frame through a WorldTransform made of an
 * origin and an orientation. Each constructor maps its requested corners to world space, validates
 * them and stores them back in local coordinates as minPoint and maxPoint. virtualMaxPoint and
 * virtualMinPoint rebuild the full rows × columns extent from each of those corners, so membership
 * and overlap tests accept a position inside either of two same-sized ranges. Tile enumeration
 * walks the minPoint-anchored range. Neighbour, transition and adjacency queries build a rectangle
 * one tile larger on every side around the same origin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class WorldRect : IPathfindingArea, IWorldArea {

	/// <summary>
	/// The corner-based constructor takes this straight from the corners without range checks; the
	/// other two constructors make it at least 1.
	/// </summary>
	private readonly short columns;

	private readonly short rows;

	/// <summary>
	/// Far corner in local coordinates, after the world position passed through
	/// TryGetValidPosition.
	/// </summary>
	private WorldPosition maxPoint;

	/// <summary>
	/// Near corner in local coordinates, after the same validation as maxPoint.
	/// </summary>
	private WorldPosition minPoint;

	private WorldTransform transform;

	/// <summary>
	/// minPoint plus (rows - 1, columns - 1): the far end of the range anchored at minPoint.
	/// </summary>
	private WorldPosition virtualMaxPoint;

	/// <summary>
	/// maxPoint minus (rows - 1, columns - 1): the near end of the range anchored at maxPoint.
	/// </summary>
	private WorldPosition virtualMinPoint;

	/// <summary>
	/// Rows count down from topLeft. Example: topLeft (5,2) and bottomRight (3,6) give 3 rows and 5
	/// columns, with origin (3,2), the corner of lowest row and column, facing East.
	/// </summary>
	public WorldRect(WorldPosition topLeft, WorldPosition bottomRight, WorldParameters worldParameters) {
		this.rows = (short)(topLeft.Row - bottomRight.Row + 1);
		this.columns = (short)(bottomRight.Column - topLeft.Column + 1);
		WorldPosition origin = new WorldPosition(bottomRight.Row, topLeft.Column);
		this.transform = new WorldTransform(origin, WorldOrientation.East);
		this.Initialize(worldParameters);
	}

	public WorldRect(WorldPosition origin, WorldOrientation orientation, short rows, short columns, WorldParameters worldParameters) {
		// Undefined orientation and sizes below 1 are rejected before any field is set.
		if (orientation == WorldOrientation.Undefined) {
			throw new ArgumentOutOfRangeException("orientation");
		}
		if (rows <= 0) {
			throw new ArgumentOutOfRangeException("rows");
		}
		if (columns <= 0) {
			throw new ArgumentOutOfRangeException("columns");
		}
		this.rows = rows;
		this.columns = columns;
		this.transform = new WorldTransform(origin, orientation);
		this.Initialize(worldParameters);
	}

	/// <summary>
	/// Zero extents are allowed here, so the smallest result is the single origin tile. Example:
	/// behind 1, forward 3, left 4, right 1 give 5 rows and 6 columns.
	/// </summary>
	public WorldRect(WorldPosition origin, WorldOrientation orientation, short rowsBehind, short rowsForward, short columnsLeft, short columnsRight, WorldParameters worldParameters) {
		if (orientation == WorldOrientation.Undefined) {
			throw new ArgumentOutOfRangeException("orientation");
		}
		if (rowsBehind < 0) {
			throw new ArgumentOutOfRangeException("rowsBehind");
		}
		if (rowsForward < 0) {
			throw new ArgumentOutOfRangeException("rowsForward");
		}
		if (columnsLeft < 0) {
			throw new ArgumentOutOfRangeException("columnsLeft");
		}
		if (columnsRight < 0) {
			throw new ArgumentOutOfRangeException("columnsRight");
		}
		this.rows = (short)(1 + rowsBehind + rowsForward);
		this.columns = (short)(1 + columnsLeft + columnsRight);
		this.transform = new WorldTransform(origin, orientation);
		// The corners are local (-rowsBehind, -columnsRight) and (rowsForward, columnsLeft), so
		// the origin lies inside the rectangle instead of at its (0,0) corner as in Initialize.
		WorldPosition worldPosition = this.transform.LocalToWorld(new WorldPosition(-rowsBehind, -columnsRight));
		WorldPosition worldPosition2 = this.transform.LocalToWorld(new WorldPosition(rowsForward, columnsLeft));
		// Each corner goes through world space so TryGetValidPosition can adjust it, and is then
		// stored back in local coordinates.
		this.minPoint = this.transform.WorldToLocal(WorldPosition.TryGetValidPosition(worldPosition, worldParameters));
		this.maxPoint = this.transform.WorldToLocal(WorldPosition.TryGetValidPosition(worldPosition2, worldParameters));
		this.virtualMaxPoint = new WorldPosition(this.minPoint.Row + this.rows - 1, this.minPoint.Column + this.columns - 1);
		this.virtualMinPoint = new WorldPosition(this.maxPoint.Row - (this.rows - 1), this.maxPoint.Column - (this.columns - 1));
	}

	public short Columns {
		get {
			return this.columns;
		}
	}

	public short Rows {
		get {
			return this.rows;
		}
	}

	public WorldTransform Transform {
		get {
			return this.transform;
		}
	}

	/// <summary>
	/// The position is moved into the local frame and tested against both ranges.
	/// </summary>
	public bool Contains(WorldPosition positionInWorldReference, WorldParameters worldParameters) {
		WorldPosition positionInSectorReference = this.transform.WorldToLocal(positionInWorldReference);
		return this.ContainsSectorPosition(positionInSectorReference);
	}

	/// <param name="otherArea">Other Sector</param>
	public bool Contains(IWorldArea otherArea, WorldParameters worldParameters) {
		if (otherArea is WorldRect) {
			WorldRect worldRect = otherArea as WorldRect;
			// Only the four corners built from minPoint and maxPoint are tested, not the virtual
			// corners or interior tiles.
			WorldPosition positionInWorldReference = worldRect.transform.LocalToWorld(worldRect.minPoint);
			WorldPosition positionInWorldReference2 = worldRect.transform.LocalToWorld(worldRect.maxPoint);
			WorldPosition positionInWorldReference3 = worldRect.transform.LocalToWorld(new WorldPosition(worldRect.minPoint.Row, worldRect.maxPoint.Column));
			WorldPosition positionInWorldReference4 = worldRect.transform.LocalToWorld(new WorldPosition(worldRect.maxPoint.Row, worldRect.minPoint.Column));

			return this.Contains(positionInWorldReference, worldParameters) && this.Contains(positionInWorldReference2, worldParameters) && this.Contains(positionInWorldReference3, worldParameters) && this.Contains(positionInWorldReference4, worldParameters);
		}
		throw new NotSupportedException();
	}

	/// <summary>
	/// Walks the perimeter of the minPoint-anchored range as one loop: up the minPoint column,
	/// along the virtualMaxPoint row, down the virtualMaxPoint column, back along the minPoint row.
	/// Example: 3 rows by 4 columns make 3 + 4 + 3 + 4 = 14 visits but 10 distinct tiles when all
	/// are valid and distinct.
	/// </summary>
	public WorldPosition[] GetBorderTiles(WorldParameters worldParameters) {
		List<WorldPosition> borderTiles = new List<WorldPosition>();
		for (short row = this.minPoint.Row; row <= this.virtualMaxPoint.Row; row += 1) {
			WorldPosition validPosition = WorldPosition.GetValidPosition(this.transform.LocalToWorld(new WorldPosition(row, this.minPoint.Column)), worldParameters);
			// Positions outside the world are dropped, and corners reached by two edges are kept
			// once.
			if (validPosition.IsValid && !borderTiles.Contains(validPosition)) {
				borderTiles.Add(validPosition);
			}
		}
		for (short column = this.minPoint.Column; column <= this.virtualMaxPoint.Column; column += 1) {
			WorldPosition validPosition = WorldPosition.GetValidPosition(this.transform.LocalToWorld(new WorldPosition(this.virtualMaxPoint.Row, column)), worldParameters);
			if (validPosition.IsValid && !borderTiles.Contains(validPosition)) {
				borderTiles.Add(validPosition);
			}
		}
		for (short row = this.virtualMaxPoint.Row; row >= this.minPoint.Row; row -= 1) {
			WorldPosition validPosition = WorldPosition.GetValidPosition(this.transform.LocalToWorld(new WorldPosition(row, this.virtualMaxPoint.Column)), worldParameters);
			if (validPosition.IsValid && !borderTiles.Contains(validPosition)) {
				borderTiles.Add(validPosition);
			}
		}
		for (short column = this.virtualMaxPoint.Column; column >= this.minPoint.Column; column -= 1) {
			WorldPosition validPosition = WorldPosition.GetValidPosition(this.transform.LocalToWorld(new WorldPosition(this.minPoint.Row, column)), worldParameters);
			if (validPosition.IsValid && !borderTiles.Contains(validPosition)) {
				borderTiles.Add(validPosition);
			}
		}
		return borderTiles.ToArray();
	}

	public WorldPosition[] GetNeighbourTiles(WorldParameters worldParameters) {
		// A rectangle two larger in each dimension, extended by one tile on every side. Its border
		// is the ring of tiles just outside this rectangle.
		WorldRect outerRect = new WorldRect(this.transform.Origin, this.transform.Orientation, 1, this.rows, this.columns, 1, worldParameters);
		return outerRect.GetBorderTiles(worldParameters);
	}

	public List<WorldPosition[]> GetTransitions(WorldParameters worldParameters) {
		List<WorldPosition[]> transitions = new List<WorldPosition[]>();
		WorldPosition[] borderTiles = this.GetBorderTiles(worldParameters);
		// Same ring construction as GetNeighbourTiles: one tile larger on every side.
		WorldRect outerRect = new WorldRect(this.transform.Origin, this.transform.Orientation, 1, this.rows, this.columns, 1, worldParameters);
		WorldPosition[] outerBorderTiles = outerRect.GetBorderTiles(worldParameters);
		for (int i = 0; i < borderTiles.Length; i++) {
			for (int j = 0; j < outerBorderTiles.Length; j++) {
				// Distance uses the world's cyclic flag and column count, so tiles on either side
				// of a wrapping seam can still pair.
				if (WorldPosition.GetDistance(borderTiles[i], outerBorderTiles[j], worldParameters.IsCyclicWorld, worldParameters.Columns) == 1) {
					WorldPosition[] newTransition = new WorldPosition[] { borderTiles[i], outerBorderTiles[j] };
					// Each ordered (inner, outer) pair is kept once.
					if (!transitions.Any((WorldPosition[] transition) => transition[0] == newTransition[0] && transition[1] == newTransition[1])) {
						transitions.Add(newTransition);
					}
				}
			}
		}
		return transitions;
	}

	/// <summary>
	/// Same walk as GetWorldPositions but without validation, so positions outside the world's
	/// valid range are returned as the transform produces them.
	/// </summary>
	public WorldPosition[] GetVirtualWorldPositions() {
		List<WorldPosition> worldPositions = new List<WorldPosition>();
		for (short row = this.minPoint.Row; row <= this.virtualMaxPoint.Row; row += 1) {
			for (short column = this.minPoint.Column; column <= this.virtualMaxPoint.Column; column += 1) {
				WorldPosition worldPosition = this.transform.LocalToWorld(new WorldPosition(row, column));
				if (!worldPositions.Contains(worldPosition)) {
					worldPositions.Add(worldPosition);
				}
			}
		}
		return worldPositions.ToArray();
	}

	public WorldPosition[] GetWorldPositions(WorldParameters worldParameters) {	
		List<WorldPosition> worldPositions = new List<WorldPosition>();
		for (short row = this.minPoint.Row; row <= this.virtualMaxPoint.Row; row += 1) {
			for (short column = this.minPoint.Column; column <= this.virtualMaxPoint.Column; column += 1) {
				WorldPosition worldPosition = WorldPosition.GetValidPosition(this.transform.LocalToWorld(new WorldPosition(row, column)), worldParameters);
				// Invalid tiles are dropped, and duplicates are removed, for example when
				// validation maps two local tiles to one world tile.
				if (worldPosition.IsValid && !worldPositions.Contains(worldPosition)) {
					worldPositions.Add(worldPosition);
				}
			}
		}
		return worldPositions.ToArray();
	}

	public bool Intersects(IWorldArea otherArea, WorldParameters worldParameters) {
		if (otherArea is WorldRect) {
			WorldRect otherRect = otherArea as WorldRect;
			// The other rectangle's corners are moved into this frame so one set of row and column
			// comparisons works; the Min and Max below handle corners that come out reversed when
			// the orientations differ.
			WorldPosition otherMinPoint = otherRect.transform.LocalToOtherTransform(otherRect.minPoint, this.transform);
			WorldPosition otherMaxPoint = otherRect.transform.LocalToOtherTransform(otherRect.maxPoint, this.transform);
			int maximumRow  = Math.Max((int)otherMinPoint.Row, (int)otherMaxPoint.Row);
			int minimumRow = Math.Min((int)otherMinPoint.Row, (int)otherMaxPoint.Row);
			int maximumColumn = Math.Max((int)otherMinPoint.Column, (int)otherMaxPoint.Column);
			int minimumColumn = Math.Min((int)otherMinPoint.Column, (int)otherMaxPoint.Column);
			// True when the other rectangle's row span overlaps this rectangle's row range, and the
			// same holds for columns. Each range is checked against both the min-anchored and the
			// max-anchored extent.
			return ((minimumRow <= this.virtualMaxPoint.Row && maximumRow >= this.minPoint.Row) || (minimumRow <= this.maxPoint.Row && maximumRow >= this.virtualMinPoint.Row))
			       && ((minimumColumn <= this.virtualMaxPoint.Column && maximumColumn >= this.minPoint.Column) || (minimumColumn <= this.maxPoint.Column && maximumColumn >= this.virtualMinPoint.Column));
		}
		throw new NotSupportedException();
	}

	/// <param name="otherArea">Other Sector</param>
	public bool IsAdjacent(IWorldArea otherArea, WorldParameters worldParameters) {
		if (otherArea is WorldRect) {
			WorldRect worldRect = otherArea as WorldRect;
			// Adjacent means overlapping this one-tile ring but not this rectangle. Example: for 3
			// rows by 4 columns the ring spans local rows -1..3 and columns -1..4, so a rectangle
			// lying only on local row 3 within those columns counts.
			WorldRect sectorOutside = new WorldRect(this.transform.Origin, this.transform.Orientation, 1, this.rows, this.columns, 1, worldParameters);
			return !this.Intersects(worldRect, worldParameters) && sectorOutside.Intersects(worldRect, worldParameters);
		}
		throw new NotSupportedException();
	}

	public override string ToString() {
		// Prints the transform followed by the row and column counts.
		return string.Format("{0} Rows={1} Columns={2}", new object[] {
			this.transform.ToString(),
			this.rows,
			this.columns
		});
	}

	/// <summary>
	/// True when the position lies in minPoint..virtualMaxPoint or in virtualMinPoint..maxPoint.
	/// </summary>
	private bool ContainsSectorPosition(WorldPosition positionInSectorReference) {
		return positionInSectorReference.Row >= this.minPoint.Row && positionInSectorReference.Row <= this.virtualMaxPoint.Row && positionInSectorReference.Column >= this.minPoint.Column && positionInSectorReference.Column <= this.virtualMaxPoint.Column
			|| positionInSectorReference.Row >= this.virtualMinPoint.Row && positionInSectorReference.Row <= this.maxPoint.Row && positionInSectorReference.Column >= this.virtualMinPoint.Column && positionInSectorReference.Column <= this.maxPoint.Column;
	}

	private void Initialize(WorldParameters worldParameters) {
		// Uses local corners (0,0) and (rows - 1, columns - 1), so the origin is the near corner;
		// validation works as in the extent-based constructor.
		WorldPosition worldPosition = this.transform.LocalToWorld(new WorldPosition(0, 0));
		WorldPosition worldPosition2 = this.transform.LocalToWorld(new WorldPosition(this.rows - 1, this.columns - 1));
		this.minPoint = this.transform.WorldToLocal(WorldPosition.TryGetValidPosition(worldPosition, worldParameters));
		this.maxPoint = this.transform.WorldToLocal(WorldPosition.TryGetValidPosition(worldPosition2, worldParameters));
		// Example: 3 rows and 4 columns with minPoint (0,0) give virtualMaxPoint (2,3); maxPoint
		// (2,3) gives virtualMinPoint (0,0).
		this.virtualMaxPoint = new WorldPosition(this.minPoint.Row + this.rows - 1, this.minPoint.Column + this.columns - 1);
		this.virtualMinPoint = new WorldPosition(this.maxPoint.Row - (this.rows - 1), this.maxPoint.Column - (this.columns - 1));
	}
}
