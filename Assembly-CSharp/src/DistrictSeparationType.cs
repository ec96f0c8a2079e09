/// <summary>
/// Kinds of separation between districts: none, fence, battlement or outside siege.
/// </summary>
public enum DistrictSeparationType
{
    None,
    Fence,
    Battlement,
    OutsideSiege
}
