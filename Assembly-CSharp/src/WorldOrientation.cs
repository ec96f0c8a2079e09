/// <summary>
/// Six directions counted from East, with -1 meaning no direction.
/// </summary>
public enum WorldOrientation
{
	Undefined = -1,
	East,
	NorthEast,
	NorthWest,
	West,
	SouthWest,
	SouthEast
}
