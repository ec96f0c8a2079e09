/*
 * Row/column tile coordinate on a hex grid, stored as two shorts, where odd rows sit half a tile
 * to the right and negative coordinates mark an invalid tile. Static helpers wrap columns for
 * cyclic worlds, clip to map bounds, measure hex distance, find neighbours through WorldTransform
 * and WorldCircle, and turn pairs of tiles into directions and WorldOrientation values.
 * GetNeighbours chains GetNeighbourTile into GetValidPosition and then filters on IsValid. The
 * struct also writes itself as XML attributes and as two Int32 values, and defines value equality,
 * hashing and component-wise arithmetic.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.IO;
using Cyrotor.Unity.Math;
using UnityEngine;

[Serializable]
public struct WorldPosition : IXmlSerializable, IBinarySerializable, IEquatable<WorldPosition>
{
    /// <summary>
    /// Returned by GetValidPosition for off-map tiles and produced by the int constructor on
    /// overflow.
    /// </summary>
    public static WorldPosition Invalid = new WorldPosition(-1, -1);

    public static WorldPosition Zero = new WorldPosition(0, 0);

    public static int[][][] NeighborOffsets = new int[][][]
    {
        new int[][]
        {
            new int[]
            {
                0,
                1
            },
            new int[]
            {
                1,
                0
            },
            new int[]
            {
                1,
                -1
            },
            new int[]
            {
                0,
                -1
            },
            new int[]
            {
                -1,
                -1
            },
            new int[]
            {
                -1,
                0
            }
        },
        new int[][]
        {
            new int[]
            {
                0,
                1
            },
            new int[]
            {
                1,
                1
            },
            new int[]
            {
                1,
                0
            },
            new int[]
            {
                0,
                -1
            },
            new int[]
            {
                -1,
                0
            },
            new int[]
            {
                -1,
                1
            }
        }
    };

    public short Row;

    public short Column;

    /// <summary>
    /// Checks only for negative values; it does not test against the map size.
    /// </summary>
    public bool IsValid
    {
        get
        {
            return this.Row >= 0 && this.Column >= 0;
        }
    }

    public WorldPosition(WorldPosition position)
    {
        this.Row = position.Row;
        this.Column = position.Column;
    }

    /// <summary>
    /// Convert.ToInt16 on a float rounds to the nearest integer and throws OverflowException
    /// outside the short range; unlike the int constructor, this one does not catch it.
    /// </summary>
    public WorldPosition(global::UnityEngine.Vector2 position)
    {
        this.Row = System.Convert.ToInt16(position.y);
        this.Column = System.Convert.ToInt16(position.x);
    }

    /// <summary>
    /// Values outside the short range give (-1,-1), equal to Invalid, instead of an exception; the
    /// + and - operators depend on this.
    /// </summary>
    public WorldPosition(int row, int column)
    {
        try
        {
            this.Row = System.Convert.ToInt16(row);
            this.Column = System.Convert.ToInt16(column);
        }
        catch (System.OverflowException)
        {
            this.Row = -1;
            this.Column = -1;
        }
    }

    public WorldPosition(short row, short column)
    {
        this.Row = row;
        this.Column = column;
    }

    /// <summary>
    /// Both attributes are read while the reader is still on the element, before ReadStartElement
    /// moves past it.
    /// </summary>
    public void ReadXml(Cyrotor.Xml.XmlReader reader)
    {
        this.Row = reader.GetAttribute<short>("Row");
        this.Column = reader.GetAttribute<short>("Column");
        reader.ReadStartElement();
    }

    public void WriteXml(Cyrotor.Xml.XmlWriter writer)
    {
        writer.WriteAttributeString<short>("Row", this.Row);
        writer.WriteAttributeString<short>("Column", this.Column);
    }

    /// <summary>
    /// Cyclic worlds wrap the column into 0..Columns-1, while other worlds reject a column &gt;=
    /// Columns; in either case a row &gt;= Rows gives Invalid. Negative rows other than -1 are
    /// kept, so the result then fails IsValid without being equal to Invalid.
    /// </summary>
    public static WorldPosition GetValidPosition(WorldPosition positionInWorldReference, WorldParameters worldParameters)
    {
        // Adds a whole multiple of Columns so the sum below is never negative before %. Example:
        // Columns 40, Column -3 gives columnOffset 40, and (-3+40)%40 = 37.
        int columnOffset = (System.Math.Abs(positionInWorldReference.Column / worldParameters.Columns) + 1) * worldParameters.Columns;
        short column = -1;
        if (worldParameters.IsCyclicWorld)
        {
            column = (short)((positionInWorldReference.Column + columnOffset) % worldParameters.Columns);
        }
        else
        {
            column = ((positionInWorldReference.Column < worldParameters.Columns) ? positionInWorldReference.Column : (short)-1);
        }
        short row = (positionInWorldReference.Row < worldParameters.Rows) ? positionInWorldReference.Row : (short)-1;
        bool invalid = row == -1 || column == -1;
        WorldPosition result;
        if (invalid)
        {
            result = WorldPosition.Invalid;
        }
        else
        {
            result = new WorldPosition(row, column);
        }
        return result;
    }

    /// <summary>
    /// Same column wrap as GetValidPosition, but with no bounds check: rows and non-cyclic columns
    /// pass through unchanged. Example: Columns 40, Column 85 gives offset 120 and 205 % 40 = 5.
    /// </summary>
    public static WorldPosition TryGetValidPosition(WorldPosition positionInWorldReference, WorldParameters worldParameters)
    {
        int columnOffset = (System.Math.Abs(positionInWorldReference.Column / worldParameters.Columns) + 1) * worldParameters.Columns;
        short column = positionInWorldReference.Column;
        if (worldParameters.IsCyclicWorld)
        {
            column = (short)((positionInWorldReference.Column + columnOffset) % worldParameters.Columns);
        }
        short row = positionInWorldReference.Row;
        return new WorldPosition(row, column);
    }

    /// <summary>
    /// Hex distance in tiles. left and right are copies, so the wrap adjustment never reaches the
    /// caller.
    /// </summary>
    public static int GetDistance(WorldPosition left, WorldPosition right, bool worldIsCyclic, short numberOfColumns)
    {
        // When the column gap is at least half the map width, the larger column is shifted down by
        // one map width so the shorter way round is measured. Example: 40 columns, columns 1 and
        // 38 give a gap of 37, so 38 becomes -2 and the gap becomes 3.
        bool wrapAround = worldIsCyclic && System.Math.Abs(right.Column - left.Column) >= numberOfColumns / 2;
        if (wrapAround)
        {
            bool rightIsGreater = right.Column > left.Column;
            if (rightIsGreater)
            {
                right.Column -= numberOfColumns;
            }
            else
            {
                left.Column -= numberOfColumns;
            }
        }
        // Converts offset columns to axial columns by taking off half the row, so that hex
        // distance is a simple formula.
        int leftAxialColumn = left.Column - left.Row / 2;
        int rightAxialColumn = right.Column - right.Row / 2;
        int axialColumnDelta = rightAxialColumn - leftAxialColumn;
        int rowDelta = right.Row - left.Row;
        // With axial deltas, distance is (|dr|+|dq|+|dr+dq|)/2, which reduces to |dr+dq| when the
        // signs match and to the larger magnitude otherwise. Example: (0,0) to (2,3) gives dq =
        // 3-1 = 2 and dr = 2, so the distance is 4.
        bool sameSign = System.Math.Sign(rowDelta) == System.Math.Sign(axialColumnDelta);
        int result;
        if (sameSign)
        {
            result = System.Math.Abs(rowDelta + axialColumnDelta);
        }
        else
        {
            result = System.Math.Max(System.Math.Abs(rowDelta), System.Math.Abs(axialColumnDelta));
        }
        return result;
    }

    /// <summary>
    /// Distance 0 returns the input unchanged. The result is neither wrapped nor clipped to the
    /// map; callers such as GetNeighbours pass it through GetValidPosition.
    /// </summary>
    public static WorldPosition GetNeighbourTile(WorldPosition positionInWorldReference, WorldOrientation direction, int distance = 1)
    {
        bool undefinedDirection = direction == WorldOrientation.Undefined;
        if (undefinedDirection)
        {
            throw new System.ArgumentException("Direction is undefined.", "direction");
        }
        bool negativeDistance = distance < 0;
        if (negativeDistance)
        {
            throw new System.ArgumentOutOfRangeException("distance");
        }
        bool zeroDistance = distance == 0;
        WorldPosition result;
        if (zeroDistance)
        {
            result = positionInWorldReference;
        }
        else
        {
            // Anchors a transform at the tile facing direction and maps local (row 0, column
            // distance) back into world coordinates.
            WorldTransform worldTransform = new WorldTransform(positionInWorldReference, direction);
            result = worldTransform.LocalToWorld(new WorldPosition(0, distance));
        }
        return result;
    }

    /// <summary>
    /// Unit vector between the geometric centres of two tiles. In a cyclic world the target column
    /// is first moved to its nearest copy, so the vector points the short way round.
    /// </summary>
    public static Vector2 GetDirection(WorldPosition worldPosition, WorldPosition lookAtWorldPosition, bool worldIsCyclic, short numberOfColumns)
    {
        if (worldIsCyclic)
        {
            int columnDelta = lookAtWorldPosition.Column - worldPosition.Column;
            // C# % keeps the sign of the dividend, so columnDelta stays in -(Columns-1)..Columns-1 and
            // both shift branches are needed.
            columnDelta %= numberOfColumns;
            // Example: 40 columns, from column 38 to column 1 gives delta -37, below -20, so the
            // target becomes column 41 and the delta becomes 3.
            short halfColumnCount = (short)(numberOfColumns / 2);
            bool beyondHalfRight = columnDelta > halfColumnCount;
            if (beyondHalfRight)
            {
                lookAtWorldPosition.Column -= numberOfColumns;
            }
            else
            {
                bool beyondHalfLeft = columnDelta < -halfColumnCount;
                if (beyondHalfLeft)
                {
                    lookAtWorldPosition.Column += numberOfColumns;
                }
            }
        }
        Vector2 center = default(Vector2);
        // Centre x is two apothems per column plus one, and one more on odd rows; centre y is one
        // side per row plus the radius. The same formula is used for the target below.
        center.x = center.x + (float)(worldPosition.Column * Hexagon.One.Apothem * 2f + (float)Hexagon.One.Apothem);
        center.y = center.y + (float)(worldPosition.Row * Hexagon.One.Side + Hexagon.One.Radius);
        bool oddRow = worldPosition.Row % 2 != 0;
        if (oddRow)
        {
            center.x = center.x + (float)Hexagon.One.Apothem;
        }
        Vector2 lookAtCenter = default(Vector2);
        lookAtCenter.x = lookAtCenter.x + (float)(lookAtWorldPosition.Column * Hexagon.One.Apothem * 2f + (float)Hexagon.One.Apothem);
        lookAtCenter.y = lookAtCenter.y + (float)(lookAtWorldPosition.Row * Hexagon.One.Side + Hexagon.One.Radius);
        bool lookAtOddRow = lookAtWorldPosition.Row % 2 != 0;
        if (lookAtOddRow)
        {
            lookAtCenter.x = lookAtCenter.x + (float)Hexagon.One.Apothem;
        }
        // For two identical tiles the difference is the zero vector, and Unity's normalized
        // returns zero.
        return (lookAtCenter - center).normalized;
    }

    public static WorldOrientation GetOrientation(WorldPosition worldPosition, WorldPosition lookAtWorldPosition, bool worldIsCyclic, short numberOfColumns)
    {
        Vector2 direction = WorldPosition.GetDirection(worldPosition, lookAtWorldPosition, worldIsCyclic, numberOfColumns);
        // The factor converts radians to degrees.
        int degrees = Mathf.RoundToInt(Cyrotor.Extensions.Vector2Extension.PositiveAngle(direction) * 57.29578f);
        // Maps each 60° sector centred on a multiple of 60° to one orientation: 0..29 gives 0,
        // 30..89 gives 1, and 330..359 gives 6 % 6 = 0.
        int facing = (degrees + 30) / 60 % 6;
        return (WorldOrientation)facing;
    }

    /// <summary>
    /// Uses Hexagon.GetGeometryPosition and applies no cyclic wrap, unlike GetDirection.
    /// </summary>
    public static float GetRealAngleBetween(WorldPosition referencePosition, WorldPosition position)
    {
        Vector2 referencePoint = Hexagon.GetGeometryPosition(referencePosition.Row, referencePosition.Column);
        Vector2 point = Hexagon.GetGeometryPosition(position.Row, position.Column);
        Vector2 offset = point - referencePoint;
        return Cyrotor.Unity.Math.Helper.GetPositiveAngle(Mathf.Atan2(offset.y, offset.x));
    }

    /// <summary>
    /// Range 0 is accepted; the work of picking tiles and clipping them with worldParameters is
    /// delegated to WorldCircle.
    /// </summary>
    public static WorldPosition[] GetTilesInRange(WorldPosition centerPosition, int range, WorldParameters worldParameters)
    {
        bool invalidCenter = !centerPosition.IsValid;
        if (invalidCenter)
        {
            throw new System.ArgumentOutOfRangeException("centerPosition", "The center position is an invalid position (" + centerPosition + ").");
        }
        bool negativeRange = range < 0;
        if (negativeRange)
        {
            throw new System.ArgumentOutOfRangeException("range");
        }
        WorldCircle worldCircle = new WorldCircle(centerPosition, range);
        return worldCircle.GetWorldPositions(worldParameters);
    }

    public static WorldPosition Random(System.Random random, WorldParameters worldParameters)
    {
        bool nullRandom = random == null;
        if (nullRandom)
        {
            throw new System.ArgumentNullException("random");
        }
        // Next(n) returns 0..n-1, so the result lies inside the map when Rows and Columns are
        // positive.
        return new WorldPosition(random.Next(worldParameters.Rows), random.Next(worldParameters.Columns));
    }

    /// <summary>
    /// Must read in the same order and width as Serialize: Row then Column, each as Int32, narrowed
    /// back to short.
    /// </summary>
    public void Deserialize(BinaryReader reader)
    {
        Row = (short)reader.ReadInt32();
        Column = (short)reader.ReadInt32();
    }

    public override bool Equals(object x)
    {
        var result = false;
        if (!object.ReferenceEquals(x, null))
        {
            // Compares exact types, so a boxed value of any other type is never equal.
            if (x.GetType() == typeof(WorldPosition))
            {
                result = this.Row == ((WorldPosition)x).Row && this.Column == ((WorldPosition)x).Column;
            }
        }
        return result;
    }

    public bool Equals(WorldPosition other)
    {
        return this.Row == other.Row && this.Column == other.Column;
    }

    public override int GetHashCode()
    {
        // Row sits in the upper 16 bits and Column is added into the lower ones; a negative Column
        // borrows from the Row bits, so (1,-1) hashes as 0xFFFF.
        return unchecked(((uint)((Row << 16) + Column)).GetHashCode());
    }

    /// <summary>
    /// Up to six neighbours in orientation order 0..5. Tiles off the map are dropped, so edge tiles
    /// return fewer, and in cyclic worlds the columns are wrapped.
    /// </summary>
    public List<WorldPosition> GetNeighbours(WorldParameters worldParameters)
    {
        List<WorldPosition> neighbours = new List<WorldPosition>();
        for (int i = 0; i < 6; i++)
        {
            WorldPosition validPosition = WorldPosition.GetValidPosition(WorldPosition.GetNeighbourTile(this, (WorldOrientation)i, 1), worldParameters);
            // Also removes negative-row results that GetValidPosition does not turn into Invalid.
            bool invalid = !validPosition.IsValid;
            if (!invalid)
            {
                neighbours.Add(validPosition);
            }
        }
        return neighbours;
    }

    public void Serialize(BinaryWriter writer)
    {
        writer.Write((int)Row);
        writer.Write((int)Column);
    }

    /// <summary>
    /// Converts into the transform's local space and then lays the result out with Row varying
    /// fastest. Example: local (2,3) with rowLength 5 gives 2 + 5*3 = 17.
    /// </summary>
    public int To2DArrayIndex(WorldTransform transform, int rowLength)
    {
        WorldPosition worldPosition = transform.WorldToLocal(this);
        return worldPosition.Row + rowLength * worldPosition.Column;
    }

    public override string ToString()
    {
        return string.Format("({0},{1})", this.Row, this.Column);
    }

    public static bool operator ==(WorldPosition left, WorldPosition right)
    {
        return left.Row == right.Row && left.Column == right.Column;
    }

    public static bool operator !=(WorldPosition left, WorldPosition right)
    {
        return left.Row != right.Row || left.Column != right.Column;
    }

    public static WorldPosition operator +(WorldPosition position1, WorldPosition position2)
    {
        // Sums go through the int constructor, so leaving the short range gives Invalid; for
        // example (32767,0)+(1,0) is (-1,-1).
        return new WorldPosition(position1.Row + position2.Row, position1.Column + position2.Column);
    }

    public static WorldPosition operator -(WorldPosition position1, WorldPosition position2)
    {
        return new WorldPosition(position1.Row - position2.Row, position1.Column - position2.Column);
    }

}
