/// <summary>
/// The result of one SynchronousJob call: running, success or failure.
/// </summary>
public enum SynchronousJobState
{
	Running,
	Success,
	Failure
}
