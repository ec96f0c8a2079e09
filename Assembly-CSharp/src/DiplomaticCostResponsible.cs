/// <summary>
/// Which empire a diplomatic cost falls on (proposer, provider or receiver), stored in one byte.
/// </summary>
public enum DiplomaticCostResponsible : byte
{
    EmpireWhichProposes,
    EmpireWhichProvides,
    EmpireWhichReceives
}
