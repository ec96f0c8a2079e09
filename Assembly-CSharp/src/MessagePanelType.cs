/// <summary>
/// The three categories that a message panel can be shown under.
/// </summary>
public enum MessagePanelType
{
	WARNING,
	IMPORTANT,
	INFORMATIVE
}
