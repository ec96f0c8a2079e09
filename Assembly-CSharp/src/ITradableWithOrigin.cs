/// <summary>
/// Tradable extension that exposes the last known TradableOrigin.
/// </summary>
public interface ITradableWithOrigin
{
    TradableOrigin LastKnownOrigin { get; }
}
