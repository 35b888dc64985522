/*
 * Both tests launch a game through ResearchTests.LaunchGame and post each order to the controller
 * of the empire that gives it, most of them checking the server's response; some posts also pass a
 * condition on the state the order should lead to, such as the technology being researched. The
 * first test follows one unit from its army to the market and into the buyer's army, checking the
 * money on both sides; the second checks what the server turns down and that a refusal changes
 * nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// The marketplace of a game launched as the program launches one: a unit of the user's settler
	/// army sold, then bought by the AI's empire, each through its empire's controller; the server
	/// prices both and each client moves the unit and the money.
	/// </summary>
	[Collection("Framework")]
	public class MarketplaceTests
	{
		[Fact]
		public void AUnitSoldLeavesItsArmyForTheMarketAndABuyerPaysItsPriceToGetIt()
		{
			global::PlayerController playerController = ResearchTests.LaunchGame();
			global::Empire empire = (global::Empire)playerController.Empire;
			MajorEmpire other = ResearchTests.OtherEmpire(empire);
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			ITradeManagementService marketplace = game.Services.GetService<ITradeManagementService>();
			// The user's empire starts with one army of one standard unit, the unit sold here.
			Army settlers = Assert.Single(empire.GetAgency<DepartmentOfDefense>().Armies);
			Unit unit = Assert.Single(settlers.StandardUnits);

			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, new OrderSelloutTradableUnits(empire.Index, new GameEntityGUID[] { unit.GUID })));
			// The army left with no unit is gone from the empire's armies.
			Assert.Empty(empire.GetAgency<DepartmentOfDefense>().Armies);
			List<ITradable> tradables;
			Assert.True(marketplace.TryGetTradables(TradableUnit.ReadOnlyCategory, out tradables));
			TradableUnit tradable = Assert.IsType<TradableUnit>(Assert.Single(tradables));
			Assert.Equal(unit.GUID, tradable.GameEntityGUID);
			Assert.Equal(40f, empire.GetPropertyValue("EmpireMoneyStock"));

			global::PlayerController ai = other.PlayerControllers.AI;
			DepartmentOfScience science = other.GetAgency<DepartmentOfScience>();
			Army buyers = Assert.Single(other.GetAgency<DepartmentOfDefense>().Armies);
			// Buying needs the MarketplaceMercenaries technology, unlocked here; the second test
			// shows the purchase refused without it.
			ResearchTests.Post(ai, new OrderForceUnlockTechnology(other.Index, TechnologyDefinition.Names.MarketplaceMercenaries), () => science.GetTechnologyState(TechnologyDefinition.Names.MarketplaceMercenaries) == DepartmentOfScience.ConstructibleElement.State.Researched);
			// The transfer leaves the AI's stock at exactly 100, the sum it buys with.
			ResearchTests.Post(ai, new OrderTransferResources(other.Index, "EmpireMoney", 100f), () => other.GetPropertyValue("EmpireMoneyStock") == 100f);
			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(ai, new OrderBuyoutTradableUnit(other.Index, tradable.UID, 1f, buyers.GUID), () => buyers.StandardUnits.Contains(unit)));
			// Compared to three decimal places: 100 - 40 = 60 left the buyer's stock for this
			// unit.
			Assert.Equal(40f, other.GetPropertyValue("EmpireMoneyStock"), 3);
			// The bought unit joins the buyer's own army beside its first unit; no new army is
			// made.
			Assert.Equal(2, buyers.StandardUnits.Count);
			ITradable sold;
			// Once bought, the unit is no longer on sale under its UID.
			Assert.False(marketplace.TryGetTradableByUID(tradable.UID, out sold));
		}

		/// <summary>
		/// The server refuses a purchase the buyer cannot pay or has not the technology for, and the
		/// sale of a unit that is not the seller's.
		/// </summary>
		[Fact]
		public void TheServerRefusesAPurchaseTheBuyerCannotPayOrIsNotAllowedAndASaleOfAnotherEmpiresUnit()
		{
			global::PlayerController playerController = ResearchTests.LaunchGame();
			global::Empire empire = (global::Empire)playerController.Empire;
			MajorEmpire other = ResearchTests.OtherEmpire(empire);
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			ITradeManagementService marketplace = game.Services.GetService<ITradeManagementService>();
			Unit theirs = Assert.Single(Assert.Single(other.GetAgency<DepartmentOfDefense>().Armies).StandardUnits);
			Unit ours = Assert.Single(Assert.Single(empire.GetAgency<DepartmentOfDefense>().Armies).StandardUnits);

			// The seller may only list its own units.
			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(playerController, new OrderSelloutTradableUnits(empire.Index, new GameEntityGUID[] { theirs.GUID })));
			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, new OrderSelloutTradableUnits(empire.Index, new GameEntityGUID[] { ours.GUID })));
			List<ITradable> tradables;
			marketplace.TryGetTradables(TradableUnit.ReadOnlyCategory, out tradables);
			ulong uid = Assert.Single(tradables).UID;
			Army buyers = Assert.Single(other.GetAgency<DepartmentOfDefense>().Armies);
			global::PlayerController ai = other.PlayerControllers.AI;

			ResearchTests.Post(ai, new OrderTransferResources(other.Index, "EmpireMoney", 100f), () => other.GetPropertyValue("EmpireMoneyStock") == 100f);
			// Refused though 100 is in stock, as the technology is not yet researched.
			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(ai, new OrderBuyoutTradableUnit(other.Index, uid, 1f, buyers.GUID)));
			ResearchTests.Post(ai, new OrderForceUnlockTechnology(other.Index, TechnologyDefinition.Names.MarketplaceMercenaries), () => other.GetAgency<DepartmentOfScience>().GetTechnologyState(TechnologyDefinition.Names.MarketplaceMercenaries) == DepartmentOfScience.ConstructibleElement.State.Researched);
			// A negative transfer takes money: 100 - 50 leaves 50.
			ResearchTests.Post(ai, new OrderTransferResources(other.Index, "EmpireMoney", -50f), () => other.GetPropertyValue("EmpireMoneyStock") == 50f);
			// Refused with the technology researched but only 50 in stock.
			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(ai, new OrderBuyoutTradableUnit(other.Index, uid, 1f, buyers.GUID)));
			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(ai, new OrderBuyoutTradableUnit(other.Index, uid, 2f, buyers.GUID)));
			// The refused purchases took no money and moved no unit.
			Assert.Equal(50f, other.GetPropertyValue("EmpireMoneyStock"));
			Assert.Single(buyers.StandardUnits);
		}
	}
}
