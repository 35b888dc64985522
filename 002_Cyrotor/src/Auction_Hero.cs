/*
 * Offers the empire's heroes that are not marked unsalable, scored by the inherited
 * ComputeSimulationScore. Every sale sends the same OrderSelloutTradableHero. Only the recorded
 * instruction changes: it says Sell when the MarketplaceMercenaries technology is researched and
 * Destroy otherwise.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Xml.Serialization;

public class Auction_Hero : SimulationAuction<AuctionItem_GameEntity>
{
	public override void GatherAuctionItems(Empire empire)
	{
		base.GatherAuctionItems(empire);
		DepartmentOfEducation agency = empire.GetAgency<DepartmentOfEducation>();
		for (int i = 0; i < agency.Heroes.Count; i++)
		{
			if (this.CanSellHero(agency.Heroes[i]))
			{
				float score = this.ComputeHeroScore(agency.Heroes[i]);
				base.AuctionItems.Add(new AuctionItem_GameEntity(agency.Heroes[i], score));
			}
		}
	}

	protected override Order SellOne(Empire empire, AuctionItem_GameEntity item, ref List<AuctionInstruction> instructions)
	{
		Unit unit = item.GameEntity as Unit;
		DepartmentOfScience agency = empire.GetAgency<DepartmentOfScience>();
		// If the science agency is missing or the technology is not researched, the instruction is
		// recorded as Destroy.
		if (agency != null && agency.GetTechnologyState(TechnologyDefinition.Names.MarketplaceMercenaries) == DepartmentOfScience.ConstructibleElement.State.Researched)
		{
			instructions.Add(new AuctionInstruction(AuctionInstruction.AuctionType.Hero, AuctionInstruction.AuctionAction.Sell, unit.UnitDesign.LocalizedName, 1, string.Empty));
		}
		else
		{
			instructions.Add(new AuctionInstruction(AuctionInstruction.AuctionType.Hero, AuctionInstruction.AuctionAction.Destroy, unit.UnitDesign.LocalizedName, 1, string.Empty));
		}
		return new OrderSelloutTradableHero(empire.Index, item.ItemGuid);
	}

	private bool CanSellHero(Unit unit)
	{
		// A hero with the ReadonlyUnsalable ability is never offered.
		return !unit.CheckUnitAbility(UnitAbility.ReadonlyUnsalable, -1);
	}

	private float ComputeHeroScore(Unit unit)
	{
		return base.ComputeSimulationScore(unit);
	}
}
