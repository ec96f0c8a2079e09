/// <summary>
/// An assignment tag: nothing, temporarily assigned or assigned.
/// </summary>
public enum Tag
{
	Nothing,
	TemporaryAssigned,
	Assigned
}
