/// <summary>
/// Four district kinds; Center has value 0, the default when unset.
/// </summary>
public enum DistrictType
{
    Center,
    Exploitation,
    Extension,
    Village
}
