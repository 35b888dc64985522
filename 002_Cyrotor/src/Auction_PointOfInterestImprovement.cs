using System;
using System.Collections.Generic;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Xml.Serialization;

public class Auction_PointOfInterestImprovement : Auction<AuctionItem_GameEntity>
{
	/// <summary>
	/// Only points of interest carrying an improvement in regions of cities with upkeep are
	/// gathered.
	/// </summary>
	public override void GatherAuctionItems(Empire empire)
	{
		base.GatherAuctionItems(empire);
		DepartmentOfTheInterior agency = empire.GetAgency<DepartmentOfTheInterior>();
		for (int i = 0; i < agency.Cities.Count; i++)
		{
			float propertyValue = agency.Cities[i].GetPropertyValue(SimulationProperties.CityMoneyUpkeep);
			if (propertyValue != 0f)
			{
				for (int j = 0; j < agency.Cities[i].Region.PointOfInterests.Length; j++)
				{
					if (agency.Cities[i].Region.PointOfInterests[j].PointOfInterestImprovement != null)
					{
						// Same share-of-upkeep score as city improvements, e.g. 4 of 16 gives
						// 0.75.
						float num = this.PointOfInterestImprovementScore(agency.Cities[i].Region.PointOfInterests[j], propertyValue);
						if (num != 1f)
						{
							base.AuctionItems.Add(new AuctionItem_GameEntity(agency.Cities[i].Region.PointOfInterests[j], num));
						}
					}
				}
			}
		}
	}

	protected override Order SellOne(Empire empire, AuctionItem_GameEntity item, ref List<AuctionInstruction> instructions)
	{
		PointOfInterest pointOfInterest = item.GameEntity as PointOfInterest;
		// Parent name stays empty when the region has no city.
		string parentName = string.Empty;
		if (pointOfInterest.Region.City != null)
		{
			parentName = pointOfInterest.Region.City.LocalizedName;
		}
		instructions.Add(new AuctionInstruction(AuctionInstruction.AuctionType.Improvement, AuctionInstruction.AuctionAction.Destroy, pointOfInterest.PointOfInterestImprovement.Name, 1, parentName));
		return new OrderDestroyPointOfInterestImprovement(empire.Index, item.ItemGuid);
	}

	private float PointOfInterestImprovementScore(PointOfInterest pointOfInterest, float cityGlobalUpkeep)
	{
		return 1f - pointOfInterest.GetPropertyValue(SimulationProperties.CityMoneyUpkeep) / cityGlobalUpkeep;
	}
}
