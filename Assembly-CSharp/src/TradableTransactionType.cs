/// <summary>
/// A byte-sized trade direction: buyout or sellout.
/// </summary>
public enum TradableTransactionType : byte
{
	Buyout,
	Sellout
}
