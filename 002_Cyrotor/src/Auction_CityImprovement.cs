/*
 * Offers destroyable improvements in cities that have money upkeep. Each is scored by 1 minus its
 * share of the city's upkeep, so an improvement carrying more of the upkeep scores lower. A sale
 * records a Destroy instruction naming the improvement and its city, and returns a destroy order.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Xml.Serialization;

public class Auction_CityImprovement : Auction<AuctionItem_GameEntity>
{
	public override void GatherAuctionItems(Empire empire)
	{
		base.GatherAuctionItems(empire);
		DepartmentOfTheInterior agency = empire.GetAgency<DepartmentOfTheInterior>();
		for (int i = 0; i < agency.Cities.Count; i++)
		{
			float moneyUpkeep = agency.Cities[i].GetPropertyValue(SimulationProperties.CityMoneyUpkeep);
			// Skipping cities with zero upkeep keeps the division in CityImprovementScore from
			// dividing by zero.
			if (moneyUpkeep != 0f)
			{
				for (int j = 0; j < agency.Cities[i].CityImprovements.Count; j++)
				{
					// Improvements tagged CityImprovementUndestroyable are never offered.
					if (!agency.Cities[i].CityImprovements[j].SimulationObject.Tags.Contains("CityImprovementUndestroyable"))
					{
						float improvementScore = this.CityImprovementScore(agency.Cities[i].CityImprovements[j], moneyUpkeep);
						// A score of exactly 1 means the improvement has no upkeep, so destroying
						// it saves nothing and it is left out.
						if (improvementScore != 1f)
						{
							base.AuctionItems.Add(new AuctionItem_GameEntity(agency.Cities[i].CityImprovements[j], improvementScore));
						}
					}
				}
			}
		}
	}

	protected override Order SellOne(Empire empire, AuctionItem_GameEntity item, ref List<AuctionInstruction> instructions)
	{
		CityImprovement cityImprovement = item.GameEntity as CityImprovement;
		instructions.Add(new AuctionInstruction(AuctionInstruction.AuctionType.Improvement, AuctionInstruction.AuctionAction.Destroy, cityImprovement.CityImprovementDefinition.Name, 1, cityImprovement.City.LocalizedName));
		return new OrderDestroyCityImprovement(empire.Index, item.ItemGuid);
	}

	private float CityImprovementScore(CityImprovement cityImprovement, float cityGlobalUpkeep)
	{
		// For example, a city upkeep of 20 and an improvement upkeep of 5 give 1 - 5/20 = 0.75.
		return 1f - cityImprovement.GetPropertyValue(SimulationProperties.CityMoneyUpkeep) / cityGlobalUpkeep;
	}
}
