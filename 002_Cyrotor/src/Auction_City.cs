/*
 * Offers cities whose net money is zero or negative. Each city's score is its money loss, and each
 * sale records an instruction and returns an OrderDestroyCity for that city.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Xml.Serialization;

public class Auction_City : Auction<AuctionItem_GameEntity>
{
	public override void GatherAuctionItems(Empire empire)
	{
		base.GatherAuctionItems(empire);
		DepartmentOfTheInterior agency = empire.GetAgency<DepartmentOfTheInterior>();
		for (int i = 0; i < agency.Cities.Count; i++)
		{
			float propertyValue = agency.Cities[i].GetPropertyValue(SimulationProperties.NetCityMoney);
			if (propertyValue <= 0f)
			{
				// Negating the net money makes a larger loss a higher score; for example, a net of
				// -15 gives 15, and a net of 0 gives 0.
				base.AuctionItems.Add(new AuctionItem_GameEntity(agency.Cities[i], -propertyValue));
			}
		}
	}

	protected override Order SellOne(Empire empire, AuctionItem_GameEntity item, ref List<AuctionInstruction> instructions)
	{
		City city = item.GameEntity as City;
		instructions.Add(new AuctionInstruction(AuctionInstruction.AuctionType.Hero, AuctionInstruction.AuctionAction.Sell, city.LocalizedName, 1, string.Empty));
		return new OrderDestroyCity(empire.Index, item.ItemGuid, true, true, -1);
	}
}
