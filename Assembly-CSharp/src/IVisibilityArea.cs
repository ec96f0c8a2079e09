using System.Collections.Generic;

/// <summary>
/// Empire-owned area that lists visible world positions and carries a dirty flag.
/// </summary>
public interface IVisibilityArea
{
    Empire Empire { get; }

    bool VisibilityDirty { get; set; }

    IEnumerable<WorldPosition> VisibleWorldPositions { get; }
}
