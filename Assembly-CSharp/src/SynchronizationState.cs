/// <summary>
/// A synchronization outcome: either synchronized, or which check did not match.
/// </summary>
public enum SynchronizationState
{
	Unset,
	Synchronized,
	ChecksumMismatch,
	TurnMismatch,
	PlayerMismatch,
	MethodMismatch
}
