/*
 * Sells booster items held in the empire's vault. It gathers them only when the science agency
 * allows trading resources and boosters. Every booster gets score 0, so whether it sells depends
 * only on how MaximumScoreToSale relates to 0. Sales of the same booster are merged into one
 * instruction whose Quantity counts them.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Xml.Serialization;

public class Auction_Booster : Auction<AuctionItem_GameEntity>
{
	public override void GatherAuctionItems(Empire empire)
	{
		base.GatherAuctionItems(empire);
		DepartmentOfScience agency = empire.GetAgency<DepartmentOfScience>();
		// When trading is not allowed, the list stays empty from the base Clear, so SellNext
		// returns null.
		if (!agency.CanTradeResourcesAndBoosters(false))
		{
			return;
		}
		DepartmentOfEducation departmentOfEducation = empire.GetAgency<DepartmentOfEducation>();
		for (int i = 0; i < departmentOfEducation.VaultCount; i++)
		{
			VaultItem vaultItem = departmentOfEducation[i];
			BoosterDefinition boosterDefinition = vaultItem.Constructible as BoosterDefinition;
			if (boosterDefinition != null)
			{
				if (!boosterDefinition.Unsalable)
				{
					base.AuctionItems.Add(new AuctionItem_GameEntity(vaultItem, 0f));
				}
			}
		}
	}

	protected override Order SellOne(Empire empire, AuctionItem_GameEntity item, ref List<AuctionInstruction> instructions)
	{
		VaultItem vaultItem = item.GameEntity as VaultItem;
		// An existing instruction with the same booster name is reused. It is created with
		// Quantity 0 so that the increment below makes the first sale count as 1.
		AuctionInstruction auctionInstruction = instructions.Find((AuctionInstruction match) => (StaticString)match.ItemName == vaultItem.Constructible.Name);
		if (auctionInstruction == null)
		{
			auctionInstruction = new AuctionInstruction(AuctionInstruction.AuctionType.Booster, AuctionInstruction.AuctionAction.Sell, vaultItem.Constructible.Name, 0, string.Empty);
			instructions.Add(auctionInstruction);
		}
		auctionInstruction.Quantity++;
		// Each sale sends an order for a single vault item GUID.
		return new OrderSelloutTradableBooster(empire.Index, vaultItem.Constructible.Name, new GameEntityGUID[]
		{
			item.ItemGuid
		});
	}
}
