/// <summary>
/// An Empire-owned positioned entity with vision height and range, and settable active, data and
/// dirty line-of-sight state.
/// </summary>
public interface ILineOfSightEntity : IWorldPositionable
{
    Empire Empire { get; }

    bool LineOfSightActive { get; set; }

    LineOfSightData LineOfSightData { get; set; }

    bool LineOfSightDirty { get; set; }

    int LineOfSightVisionHeight { get; }

    int LineOfSightVisionRange { get; }
}
