/// <summary>
/// Auction entry with a score, a removal flag and pairwise comparison.
/// </summary>
public interface IAuctionItem
{
    bool NeedToBeRemoved { get; }

    float Score { get; }

    int CompareTo(IAuctionItem item);
}
