/// <summary>
/// The button sets that a message panel can offer.
/// </summary>
public enum MessagePanelButtons
{
	Ok,
	OkCancel,
	RetryCancel,
	YesNo
}
