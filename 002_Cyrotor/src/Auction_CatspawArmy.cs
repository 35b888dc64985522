/*
 * Lists the empire's armies that have a catspaw, each with score 0. Each sale records an Army Sell
 * instruction and returns an OrderToggleCatspaw for that army with false.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Xml.Serialization;

public class Auction_CatspawArmy : SimulationAuction<AuctionItem_GameEntity>
{
	public override void GatherAuctionItems(Empire empire)
	{
		base.GatherAuctionItems(empire);
		DepartmentOfDefense agency = empire.GetAgency<DepartmentOfDefense>();
		// Only armies with HasCatspaw are offered; all share score 0, so their order after sorting
		// is set by the GUID tie-break.
		for (int i = 0; i < agency.Armies.Count; i++)
		{
			if (agency.Armies[i].HasCatspaw)
			{
				base.AuctionItems.Add(new AuctionItem_GameEntity(agency.Armies[i], 0f));
			}
		}
	}

	protected override Order SellOne(Empire empire, AuctionItem_GameEntity item, ref List<AuctionInstruction> instructions)
	{
		Army army = item.GameEntity as Army;
		instructions.Add(new AuctionInstruction(AuctionInstruction.AuctionType.Army, AuctionInstruction.AuctionAction.Sell, army.LocalizedName, 1, string.Empty));
		return new OrderToggleCatspaw(empire.Index, army.GUID, false);
	}
}
