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
    public static WorldPosition Invalid = new WorldPosition(-1, -1);

    public static WorldPosition Zero = new WorldPosition(0, 0);

    /// <summary>
    /// Indexed first by row parity, then by facing 0..5, as {row, column} deltas. Odd rows are
    /// shifted, so the diagonal offsets differ between the two tables.
    /// </summary>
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
    /// Only negativity is checked here. Whether the tile lies on a given map needs
    /// GetValidPosition.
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
    /// Convert.ToInt16 rounds a float to the nearest value and throws OverflowException when out of
    /// range. Unlike the int constructor, this one does not catch it.
    /// </summary>
    public WorldPosition(global::UnityEngine.Vector2 position)
    {
        this.Row = System.Convert.ToInt16(position.y);
        this.Column = System.Convert.ToInt16(position.x);
    }

    public WorldPosition(int row, int column)
    {
        // An int that does not fit in a short gives Invalid instead of throwing. This is why + and
        // - return Invalid on overflow.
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

    public static WorldPosition GetValidPosition(WorldPosition positionInWorldReference, WorldParameters worldParameters)
    {
        // Adds a whole multiple of Columns so the sum below is never negative before %. Example:
        // Columns 40, Column -3 gives num 40, and (-3+40)%40 = 37.
        int num = (System.Math.Abs((int)positionInWorldReference.Column / (int)worldParameters.Columns) + 1) * (int)worldParameters.Columns;
        short num2 = -1;
        bool isCyclicWorld = worldParameters.IsCyclicWorld;
        if (isCyclicWorld)
        {
            // Wraps any column, including negative ones, into 0..Columns-1.
            num2 = (short)(((int)positionInWorldReference.Column + num) % (int)worldParameters.Columns);
        }
        else
        {
            // Negative columns pass through unchanged here, and IsValid later rejects them.
            num2 = ((positionInWorldReference.Column < worldParameters.Columns) ? positionInWorldReference.Column : (short)-1);
        }
        // Only the upper bound is checked, so a negative row survives as it is.
        short num3 = (positionInWorldReference.Row < worldParameters.Rows) ? positionInWorldReference.Row : (short)-1;
        bool flag = num3 == -1 || num2 == -1;
        WorldPosition result;
        if (flag)
        {
            result = WorldPosition.Invalid;
        }
        else
        {
            result = new WorldPosition(num3, num2);
        }
        return result;
    }

    /// <summary>
    /// Wraps the column on cyclic maps but never marks anything Invalid. Out-of-range rows, and
    /// columns on non-cyclic maps, come back unchanged.
    /// </summary>
    public static WorldPosition TryGetValidPosition(WorldPosition positionInWorldReference, WorldParameters worldParameters)
    {
        // Same offset as in GetValidPosition, which keeps the modulo result non-negative.
        int num = (System.Math.Abs((int)positionInWorldReference.Column / (int)worldParameters.Columns) + 1) * (int)worldParameters.Columns;
        short column = positionInWorldReference.Column;
        bool isCyclicWorld = worldParameters.IsCyclicWorld;
        if (isCyclicWorld)
        {
            column = (short)(((int)positionInWorldReference.Column + num) % (int)worldParameters.Columns);
        }
        short row = positionInWorldReference.Row;
        return new WorldPosition(row, column);
    }

    public static int GetDistance(WorldPosition left, WorldPosition right, bool worldIsCyclic, short numberOfColumns)
    {
        // On a cyclic map a gap of half the width or more is measured the short way around, by
        // shifting the larger column down one map width. Both parameters are copies, so the
        // callers' values stay the same.
        bool flag = worldIsCyclic && System.Math.Abs((int)right.Column - (int)left.Column) >= numberOfColumns / 2;
        if (flag)
        {
            bool flag2 = right.Column > left.Column;
            if (flag2)
            {
                right.Column -= numberOfColumns;
            }
            else
            {
                left.Column -= numberOfColumns;
            }
        }
        // Turns offset coordinates into an axial column, which removes the half-step that each
        // pair of rows adds. Row 5, Column 3 gives 3 - 2 = 1.
        int num = (int)(left.Column - left.Row / 2);
        int num2 = (int)(right.Column - right.Row / 2);
        int num3 = num2 - num;
        int num4 = (int)(right.Row - left.Row);
        // Row and axial-column deltas with the same sign add up. Otherwise the larger of the two
        // gives the hex distance.
        bool flag3 = System.Math.Sign(num4) == System.Math.Sign(num3);
        int result;
        if (flag3)
        {
            result = System.Math.Abs(num4 + num3);
        }
        else
        {
            result = System.Math.Max(System.Math.Abs(num4), System.Math.Abs(num3));
        }
        return result;
    }

    /// <summary>
    /// Walks the given number of steps straight along the given direction. The result is not
    /// wrapped or range-checked.
    /// </summary>
    public static WorldPosition GetNeighbourTile(WorldPosition positionInWorldReference, WorldOrientation direction, int distance = 1)
    {
        bool flag = direction == WorldOrientation.Undefined;
        if (flag)
        {
            throw new System.ArgumentException("Direction is undefined.", "direction");
        }
        bool flag2 = distance < 0;
        if (flag2)
        {
            throw new System.ArgumentOutOfRangeException("distance");
        }
        bool flag3 = distance == 0;
        WorldPosition result;
        if (flag3)
        {
            result = positionInWorldReference;
        }
        else
        {
            WorldTransform worldTransform = new WorldTransform(positionInWorldReference, direction);
            result = worldTransform.LocalToWorld(new WorldPosition(0, distance));
        }
        return result;
    }

    public static Vector2 GetDirection(WorldPosition worldPosition, WorldPosition lookAtWorldPosition, bool worldIsCyclic, short numberOfColumns)
    {
        bool flag = worldIsCyclic;
        if (flag)
        {
            int num = (int)(lookAtWorldPosition.Column - worldPosition.Column);
            // C# % keeps the sign of the dividend, so num stays in -(Columns-1)..Columns-1 and
            // both shift branches are needed.
            num %= (int)numberOfColumns;
            short num2 = (short)(numberOfColumns / 2);
            bool flag2 = num > (int)num2;
            if (flag2)
            {
                lookAtWorldPosition.Column -= numberOfColumns;
            }
            else
            {
                bool flag3 = num < -(int)num2;
                if (flag3)
                {
                    lookAtWorldPosition.Column += numberOfColumns;
                }
            }
        }
        Vector2 vector = default(Vector2);
        // Tile centre in hex units. Odd rows are pushed right by one apothem because rows are
        // staggered.
        vector.x = vector.x + (float)((int)worldPosition.Column * Hexagon.One.Apothem * 2f + (float)Hexagon.One.Apothem);
        vector.y = vector.y + (float)((int)worldPosition.Row * Hexagon.One.Side + Hexagon.One.Radius);
        bool flag4 = worldPosition.Row % 2 != 0;
        if (flag4)
        {
            vector.x = vector.x + (float)Hexagon.One.Apothem;
        }
        Vector2 vector2 = default(Vector2);
        vector2.x = vector2.x + (float)((int)lookAtWorldPosition.Column * Hexagon.One.Apothem * 2f + (float)Hexagon.One.Apothem);
        vector2.y = vector2.y + (float)((int)lookAtWorldPosition.Row * Hexagon.One.Side + Hexagon.One.Radius);
        bool flag5 = lookAtWorldPosition.Row % 2 != 0;
        if (flag5)
        {
            vector2.x = vector2.x + (float)Hexagon.One.Apothem;
        }
        return (vector2 - vector).normalized;
    }

    public static WorldOrientation GetOrientation(WorldPosition worldPosition, WorldPosition lookAtWorldPosition, bool worldIsCyclic, short numberOfColumns)
    {
        Vector2 direction = WorldPosition.GetDirection(worldPosition, lookAtWorldPosition, worldIsCyclic, numberOfColumns);
        // Converts radians to whole degrees. The +30 then centres each 60° sector on its facing,
        // so 0–29° and 330–359° both map to facing 0.
        int num = Mathf.RoundToInt(Cyrotor.Extensions.Vector2Extension.PositiveAngle(direction) * 57.29578f);
        int num2 = (num + 30) / 60 % 6;
        return (WorldOrientation)num2;
    }

    /// <summary>
    /// Angle from referencePosition to position, with no cyclic wrap, made positive by the helper.
    /// </summary>
    public static float GetRealAngleBetween(WorldPosition referencePosition, WorldPosition position)
    {
        Vector2 geometryPosition = Hexagon.GetGeometryPosition(referencePosition.Row, referencePosition.Column);
        Vector2 geometryPosition2 = Hexagon.GetGeometryPosition(position.Row, position.Column);
        Vector2 vector = geometryPosition2 - geometryPosition;
        return Cyrotor.Unity.Math.Helper.GetPositiveAngle(Mathf.Atan2(vector.y, vector.x));
    }

    /// <summary>
    /// Throws when the center has a negative coordinate or the range is negative. A range of 0 is
    /// accepted.
    /// </summary>
    public static WorldPosition[] GetTilesInRange(WorldPosition centerPosition, int range, WorldParameters worldParameters)
    {
        bool flag = !centerPosition.IsValid;
        if (flag)
        {
            throw new System.ArgumentOutOfRangeException("centerPosition", "The center position is an invalid position (" + centerPosition + ").");
        }
        bool flag2 = range < 0;
        if (flag2)
        {
            throw new System.ArgumentOutOfRangeException("range");
        }
        WorldCircle worldCircle = new WorldCircle(centerPosition, range);
        return worldCircle.GetWorldPositions(worldParameters);
    }

    public static WorldPosition Random(System.Random random, WorldParameters worldParameters)
    {
        bool flag = random == null;
        if (flag)
        {
            throw new System.ArgumentNullException("random");
        }
        // Next(n) returns 0..n-1, so the result always lies on the map, provided Rows and Columns
        // are positive.
        return new WorldPosition(random.Next((int)worldParameters.Rows), random.Next((int)worldParameters.Columns));
    }

    public void Deserialize(BinaryReader reader)
    {
        // Four bytes are written per field, matching Serialize, and narrowed back to short on
        // read. Both methods have to change together.
        Row = (short)reader.ReadInt32();
        Column = (short)reader.ReadInt32();
    }

    public override bool Equals(object x)
    {
        var result = false;
        if (!object.ReferenceEquals(x, null))
        {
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
        // Packs Row into the high 16 bits and Column into the low bits. A negative Column carries
        // into Row's bits.
        return unchecked(((uint)((Row << 16) + Column)).GetHashCode());
    }

    public List<WorldPosition> GetNeighbours(WorldParameters worldParameters)
    {
        List<WorldPosition> list = new List<WorldPosition>();
        for (int i = 0; i < 6; i++)
        {
            // Off-map neighbours are dropped. On cyclic maps, edge neighbours wrap, so the list
            // may hold fewer than six tiles.
            WorldPosition validPosition = WorldPosition.GetValidPosition(WorldPosition.GetNeighbourTile(this, (WorldOrientation)i, 1), worldParameters);
            bool flag = !validPosition.IsValid;
            if (!flag)
            {
                list.Add(validPosition);
            }
        }
        return list;
    }

    public void Serialize(BinaryWriter writer)
    {
        writer.Write((int)Row);
        writer.Write((int)Column);
    }

    public int To2DArrayIndex(WorldTransform transform, int rowLength)
    {
        WorldPosition worldPosition = transform.WorldToLocal(this);
        // The index is taken in the transform's local frame, with Row as the fast axis. rowLength
        // is the stride per column.
        return (int)(worldPosition.Row + rowLength * worldPosition.Column);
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
        return new WorldPosition(position1.Row + position2.Row, position1.Column + position2.Column);
    }

    public static WorldPosition operator -(WorldPosition position1, WorldPosition position2)
    {
        return new WorldPosition(position1.Row - position2.Row, position1.Column - position2.Column);
    }

}
