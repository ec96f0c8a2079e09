/// <summary>
/// The answer of the server to a posted order, carried back to the poster's ticket.
/// </summary>
public enum PostOrderResponse
{
	Unknown,
	Processed,
	NotProcessed,
	PreprocessHasFailed,
}
