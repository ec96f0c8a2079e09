/// <summary>
/// Whether something needs a tick, may optionally take one, or takes none.
/// </summary>
public enum TickableState
{
	NeedTick,
	Optional,
	NoTick
}
