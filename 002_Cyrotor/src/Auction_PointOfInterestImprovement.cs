/*
 * Offers point-of-interest improvements in the regions of cities that have money upkeep. Each is
 * scored the same way as city improvements: 1 minus the improvement's upkeep over the city's
 * upkeep. A sale records a Destroy instruction and returns OrderDestroyPointOfInterestImprovement.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Xml.Serialization;

public class Auction_PointOfInterestImprovement : Auction<AuctionItem_GameEntity>
{
	public override void GatherAuctionItems(Empire empire)
	{
		base.GatherAuctionItems(empire);
		DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
		for (int i = 0; i < departmentOfTheInterior.Cities.Count; i++)
		{
			float cityMoneyUpkeep = departmentOfTheInterior.Cities[i].GetPropertyValue(SimulationProperties.CityMoneyUpkeep);
			// Cities with zero upkeep are skipped, which also keeps the score's division by zero
			// from happening.
			if (cityMoneyUpkeep != 0f)
			{
				for (int j = 0; j < departmentOfTheInterior.Cities[i].Region.PointOfInterests.Length; j++)
				{
					if (departmentOfTheInterior.Cities[i].Region.PointOfInterests[j].PointOfInterestImprovement != null)
					{
						float score = this.PointOfInterestImprovementScore(departmentOfTheInterior.Cities[i].Region.PointOfInterests[j], cityMoneyUpkeep);
						// A score of 1 means the improvement adds no upkeep, so it is not offered.
						if (score != 1f)
						{
							base.AuctionItems.Add(new AuctionItem_GameEntity(departmentOfTheInterior.Cities[i].Region.PointOfInterests[j], score));
						}
					}
				}
			}
		}
	}

	protected override Order SellOne(Empire empire, AuctionItem_GameEntity item, ref List<AuctionInstruction> instructions)
	{
		PointOfInterest pointOfInterest = item.GameEntity as PointOfInterest;
		string parentName = string.Empty;
		// When the region has no city, the instruction's parent name stays empty.
		if (pointOfInterest.Region.City != null)
		{
			parentName = pointOfInterest.Region.City.LocalizedName;
		}
		instructions.Add(new AuctionInstruction(AuctionInstruction.AuctionType.Improvement, AuctionInstruction.AuctionAction.Destroy, pointOfInterest.PointOfInterestImprovement.Name, 1, parentName));
		return new OrderDestroyPointOfInterestImprovement(empire.Index, item.ItemGuid);
	}

	private float PointOfInterestImprovementScore(PointOfInterest pointOfInterest, float cityGlobalUpkeep)
	{
		// For example, a city upkeep of 10 and an improvement upkeep of 4 give 0.6.
		return 1f - pointOfInterest.GetPropertyValue(SimulationProperties.CityMoneyUpkeep) / cityGlobalUpkeep;
	}
}
