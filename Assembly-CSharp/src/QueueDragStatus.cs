/// <summary>
/// Three drag states for a queue, with NONE as the zero default.
/// </summary>
public enum QueueDragStatus
{
	NONE,
	ARMED,
	MOVED
}
