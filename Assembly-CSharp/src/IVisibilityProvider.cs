using System.Collections.Generic;

/// <summary>
/// Game entity that gives line-of-sight entities, visible areas and a set of empires, along with a
/// visibility dirty flag.
/// </summary>
public interface IVisibilityProvider : IGameEntity
{
    IEnumerable<ILineOfSightEntity> LineOfSightEntities { get; }

    IEnumerable<Empire> VisibilityEmpires { get; }

    bool VisibilityDirty { get; set; }

    IEnumerable<IVisibilityArea> VisibleAreas { get; }
}
