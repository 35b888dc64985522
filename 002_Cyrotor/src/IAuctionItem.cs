/// <summary>
/// Auction item with a score, a removal flag and a comparison against another item.
/// </summary>
public interface IAuctionItem
{
	bool NeedToBeRemoved { get; }

	float Score { get; }

	int CompareTo(IAuctionItem item);
}
