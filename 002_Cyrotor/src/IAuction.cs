using Cyrotor.Unity.Game.Orders;
using System.Collections.Generic;

/// <summary>
/// Contract of an auction over an empire's items, with gathering, sorting by DescendantSort, sale
/// caps, a priority, and SellNext returning an Order.
/// </summary>
public interface IAuction
{
	bool DescendantSort { get; set; }

	float MaximumNumberOfSale { get; set; }

	float MaximumScoreToSale { get; set; }

	int Priority { get; set; }

	int SalableItemCount { get; }

	void GatherAuctionItems(Empire empire);

	Order SellNext(Empire empire, ref List<AuctionInstruction> instructions);

	void SortAuctionItems();
}
