/// <summary>
/// Holds an editable set of world tiles placed relative to a center and forward orientation, and
/// keeps the row and column bounds of those tiles in that relative frame. Tiles come either from
/// Initialize, which rebuilds the list as a block of rows around the center, or from
/// AddWorldPosition and Unpack, which append one tile at a time and widen the bounds.
/// RelativePositionToWorldPosition and WorldPositionToRelativePosition convert between the two
/// frames. Pack and Unpack write and read the tile list as a count followed by row and column
/// pairs.
/// </summary>
public class DeploymentArea : IPathfindingArea, IWorldArea
{
    private System.Collections.Generic.List<WorldPosition> tiles;
    private WorldParameters worldParameters;

    public DeploymentArea(WorldPosition center, WorldOrientation forward, WorldParameters worldParameters)
    {
        Center = center;
        Forward = forward;
        this.worldParameters = worldParameters;
        // Bounds start at 0, so the first added tile widens them from an area that already
        // includes relative row 0, column 0.
        this.tiles = new System.Collections.Generic.List<WorldPosition>();
    }

    public WorldPosition Center { get; private set; }

    public WorldOrientation Forward { get; private set; }

    public int MaxColumn { get; set; }
    public int MaxRow { get; set; }
    public int MinColumn { get; set; }
    public int MinRow { get; set; }

    /// <summary>
    /// Appends without checking for duplicates, then grows the bounds to include the tile's
    /// relative position; RemoveWorldPosition leaves the bounds as they are.
    /// </summary>
    public void AddWorldPosition(WorldPosition worldPosition)
    {
        this.tiles.Add(worldPosition);
        WorldPosition relativePosition = this.WorldPositionToRelativePosition(worldPosition);
        if (relativePosition.Row > MaxRow)
        {
            MaxRow = relativePosition.Row;
        }
        if (relativePosition.Row < MinRow)
        {
            MinRow = relativePosition.Row;
        }
        if (relativePosition.Column > MaxColumn)
        {
            MaxColumn = relativePosition.Column;
        }
        if (relativePosition.Column < MinColumn)
        {
            MinColumn = relativePosition.Column;
        }
    }

    /// <summary>
    /// Membership by WorldPosition equality, a linear search over the list.
    /// </summary>
    public bool Contains(WorldPosition worldPosition)
    {
        return this.tiles.Contains(worldPosition);
    }

    public bool Contains(WorldPosition positionInWorldReference, WorldParameters worldParameters)
    {
        if (tiles == null)
        {
            return false;
        }
        return this.tiles.Contains(positionInWorldReference);
    }

    public bool Contains(IWorldArea otherArea, WorldParameters worldParameters)
    {
        if (this.tiles == null)
        {
            return false;
        }
        throw new System.NotSupportedException();
    }

    public WorldPosition[] GetWorldPositions()
    {
        if (this.tiles == null)
        {
            return new WorldPosition[0];
        }
        return this.tiles.ToArray();
    }

    public WorldPosition[] GetWorldPositions(WorldParameters worldParameters)
    {
        return GetWorldPositions();
    }

    public WorldPosition[] GetVirtualWorldPositions()
    {
        throw new System.NotSupportedException();
    }

    /// <summary>
    /// Sets the bounds to columns 0 to depth and rows -width to width, then rebuilds the tile list
    /// from them, dropping any tiles added earlier.
    /// </summary>
    public void Initialize(int width, int depth)
    {
        MaxColumn = depth;
        MaxRow = width;
        MinColumn = 0;
        MinRow = -width;
        Initialize();
    }

    /// <summary>
    /// Walks |Column| tiles from Center along Forward.Rotate(3), so the sign of Column does not
    /// change the result. It then walks |Row| tiles sideways, alternating Rotate(2 * side) and
    /// Rotate(side), the same zig-zag Initialize uses for rows. Example: Row = -3 steps along
    /// Rotate(-2), Rotate(-1), Rotate(-2). The end tile goes through GetValidPosition and may be
    /// invalid.
    /// </summary>
    public WorldPosition RelativePositionToWorldPosition(WorldPosition relativePosition)
    {
        WorldPosition currentPosition = Center;
        WorldOrientation oppositeForward = Forward.Rotate(3);

        currentPosition = WorldPosition.GetNeighbourTile(currentPosition, oppositeForward, UnityEngine.Mathf.Abs(relativePosition.Column));
        int side = 1;
        if (relativePosition.Row < 0)
        {
            side = -1;
        }
        for (int i = 0; i < UnityEngine.Mathf.Abs(relativePosition.Row); i++)
        {
            if (i % 2 == 0)
            {
                currentPosition = WorldPosition.GetNeighbourTile(currentPosition, Forward.Rotate(2 * side), 1);
            }
            else
            {
                currentPosition = WorldPosition.GetNeighbourTile(currentPosition, Forward.Rotate(1 * side), 1);
            }
        }
        return WorldPosition.GetValidPosition(currentPosition, worldParameters);
    }

    public void RemoveWorldPosition(WorldPosition worldPosition)
    {
        this.tiles.Remove(worldPosition);
    }

    /// <summary>
    /// WorldTransform gives a first guess, and each candidate is checked by converting it back.
    /// Because the zig-zag row steps can shift the column by one, the neighbouring columns are
    /// tried too. Returns WorldPosition.Invalid if none of the three maps back to the input.
    /// </summary>
    public WorldPosition WorldPositionToRelativePosition(WorldPosition worldPosition)
    {
        WorldPosition relativePosition;
        WorldTransform notRelativeTransform = new WorldTransform(this.Center, this.Forward);
        relativePosition = notRelativeTransform.WorldToLocal(worldPosition);
        WorldPosition backPosition = RelativePositionToWorldPosition(relativePosition);
        if (backPosition == worldPosition)
        {
            return relativePosition;
        }
        backPosition = RelativePositionToWorldPosition(new WorldPosition(relativePosition.Row, relativePosition.Column - 1));
        if (backPosition == worldPosition)
        {
            return new WorldPosition(relativePosition.Row, relativePosition.Column - 1);
        }
        backPosition = RelativePositionToWorldPosition(new WorldPosition(relativePosition.Row, relativePosition.Column + 1));
        if (backPosition == worldPosition)
        {
            return new WorldPosition(relativePosition.Row, relativePosition.Column + 1);
        }
        return WorldPosition.Invalid;
    }

    public bool Intersects(IWorldArea otherArea, WorldParameters worldParameters)
    {
        throw new System.NotSupportedException();
    }

    public bool IsAdjacent(IWorldArea otherArea, WorldParameters worldParameters)
    {
        throw new System.NotSupportedException();
    }

    /// <summary>
    /// Format: an Int32 tile count, then each tile's Row and Column in list order; Unpack reads
    /// these back as two Int16 values per tile.
    /// </summary>
    public void Pack(System.IO.BinaryWriter writer)
    {
        writer.Write(tiles.Count);
        for (int i = 0; i < tiles.Count; i++)
        {
            writer.Write(tiles[i].Row);
            writer.Write(tiles[i].Column);
        }
    }

    /// <summary>
    /// Appends to the current list through AddWorldPosition, so bounds are widened and existing
    /// tiles are kept. Center and Forward must already match the packed area for the bounds to mean
    /// anything.
    /// </summary>
    public void Unpack(System.IO.BinaryReader reader)
    {
        short row;
        short column;
        int tileCount = reader.ReadInt32();
        for (int i = 0; i < tileCount; i++)
        {
            row = reader.ReadInt16();
            column = reader.ReadInt16();
            this.AddWorldPosition(new WorldPosition(row, column));
        }
    }

    /// <summary>
    /// Builds rows of tiles stepped along Forward.Rotate(3) from MinColumn to MaxColumn - 1: first
    /// the center row, then MaxRow rows on one side and -MinRow rows on the other. Example after
    /// Initialize(1, 3): columns 0 to 2 and rows -1 to 1 give up to 9 tiles. Tiles outside the
    /// world are skipped.
    /// </summary>
    private void Initialize()
    {
        WorldOrientation right = Forward.Rotate(3);
        int width = MaxColumn - MinColumn;
        int height = MaxRow - MinRow;
        this.tiles = new System.Collections.Generic.List<WorldPosition>(width * (2 * height + 1));
        for (int u = MinColumn; u < MaxColumn; u++)
        {
            WorldPosition upNeighbour = WorldPosition.GetValidPosition(WorldPosition.GetNeighbourTile(this.Center, right, u), worldParameters);
            if (!upNeighbour.IsValid)
            {
                continue;
            }
            this.tiles.Add(upNeighbour);
        }

        WorldPosition position = this.Center;
        // Each row start steps one tile from the previous row start, alternating Rotate(2) and
        // Rotate(1).
        for (int v = 0; v < this.MaxRow; v++)
        {
            WorldOrientation backward = (v % 2 == 0) ? this.Forward.Rotate(2) : this.Forward.Rotate(1);
            WorldPosition tempPosition = WorldPosition.GetNeighbourTile(position, backward, 1);
            position = tempPosition;
            for (int u = MinColumn; u < MaxColumn; u++)
            {
                WorldPosition upNeighbour = WorldPosition.GetValidPosition(WorldPosition.GetNeighbourTile(tempPosition, right, u), worldParameters);
                if (!upNeighbour.IsValid)
                {
                    continue;
                }
                this.tiles.Add(upNeighbour);
            }
        }
        position = this.Center;
        // v runs 0, -1, and so on. In C# -1 % 2 is -1, so odd negative v uses Rotate(-1) and the
        // alternation matches the positive side.
        for (int v = 0; v > MinRow; v--)
        {
            WorldOrientation forward = (v % 2 == 0) ? this.Forward.Rotate(-2) : this.Forward.Rotate(-1);
            WorldPosition tempPosition = WorldPosition.GetNeighbourTile(position, forward, 1);
            position = tempPosition;
            for (int u = MinColumn; u < MaxColumn; u++)
            {
                WorldPosition upNeighbour = WorldPosition.GetValidPosition(WorldPosition.GetNeighbourTile(tempPosition, right, u), worldParameters);
                if (!upNeighbour.IsValid)
                {
                    continue;
                }
                this.tiles.Add(upNeighbour);
            }
        }
    }
}
