/// <summary>
/// Exposes a unit equipment set.
/// </summary>
public interface IEquipmentProvider
{
    UnitEquipmentSet UnitEquipmentSet { get; }
}
