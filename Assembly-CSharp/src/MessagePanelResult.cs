/// <summary>
/// The answers a message panel can report, with None as the zero default.
/// </summary>
public enum MessagePanelResult
{
	None,
	Ok,
	Cancel,
	Abort,
	Retry,
	Ignore,
	Yes,
	No
}
