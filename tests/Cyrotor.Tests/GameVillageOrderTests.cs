using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// The minor faction's village won over by an army of the user's empire, in a game launched as
	/// the program launches one: bribed, converted, its faction assimilated.
	/// </summary>
	[Collection("Framework")]
	public class GameVillageOrderTests : IDisposable
	{
		/// <summary>
		/// The player goes back to the main menu, which closes the game's session.
		/// </summary>
		public void Dispose()
		{
			GameWorldOrderTests.QuitToTheMainMenu();
		}

		/// <summary>
		/// Once the empire knows how to parley, its army next to the village bribes it through the
		/// bribe action, on the target its cursor offers: the empire pays the village's price and the
		/// village is pacified; the action offers it no more.
		/// </summary>
		[Fact]
		public void AVillageBribedIsPacified()
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			global::Empire empire = (global::Empire)playerController.Empire;
			Village village = GameVillageOrderTests.Village();
			village.AddDescriptor(GameArmyOrderTests.Descriptor("<SimulationDescriptor Name='GameVillageOrderTestsPrice'><SimulationPropertyDescriptors><SimulationPropertyDescriptor Name='BribeCost' BaseValue='30'/></SimulationPropertyDescriptors></SimulationDescriptor>"), false);
			village.Refresh(false);
			Army army = GameVillageOrderTests.ArmyNextTo(empire, village);
			GameVillageOrderTests.Prepare(empire, playerController, DepartmentOfScience.TechnologyMapActionParley);
			ArmyAction bribe = Databases.GetDatabase<ArmyAction>(false).GetValue(ArmyAction_Bribe.ReadOnlyName);
			List<IGameEntity> targets = new List<IGameEntity>();
			List<StaticString> failures = new List<StaticString>();
			((IArmyActionWithTargetSelection)bribe).FillTargets(army, targets, ref failures);

			Ticket ticket;
			bribe.Execute(army, playerController, out ticket, null, Assert.Single(targets));
			GameWorldOrderTests.RunFramesUntil(() => village.HasBeenPacified);
			Assert.Equal(20f, empire.GetPropertyValue("EmpireMoneyStock"));
			Assert.False(bribe.CanExecute(army, ref failures, village));
			Assert.Contains(ArmyAction_BaseVillage.NoCanDoWhileVillageIsPacified, failures);
		}

		/// <summary>
		/// An empire of the cultists' trait that researched the conversion converts the village
		/// with its army next to it: it pays the conversion, the village is its converted village,
		/// the villagers leave and as many units of the faction's design, marked as the empire's
		/// converted villagers, spawn in it; the empire moves them out of it into an army of its own.
		/// </summary>
		[Fact]
		public void AVillageConvertedIsTheEmpiresAndItsUnitsSpawnInIt()
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			global::Empire empire = (global::Empire)playerController.Empire;
			Village village = GameVillageOrderTests.Village();
			Unit[] villagers = village.StandardUnits.ToArray();

			GameVillageOrderTests.Convert(empire, playerController, village);
			GameWorldOrderTests.RunFramesUntil(() => village.StandardUnits.Count == villagers.Length && !village.StandardUnits.Intersect(villagers).Any());
			Assert.Same(empire, village.Converter);
			Assert.Same(village, Assert.Single(((MajorEmpire)empire).ConvertedVillages));
			Assert.All(village.StandardUnits, (Unit unit) => Assert.True(unit.SimulationObject.Tags.Contains(DepartmentOfTheInterior.TagConvertedVillageUnit)));
			Assert.All(village.StandardUnits, (Unit unit) => Assert.Equal(villagers[0].UnitDesign.Name, unit.UnitDesign.Name));
			Assert.Equal(20f, empire.GetPropertyValue("EmpireMoneyStock"));

			// The converter moves the village's units out into a new army of its own.
			Unit[] converted = village.StandardUnits.ToArray();
			WorldPosition position = DepartmentOfDefense.GetAvailablePositionsForArmyCreation(village)[0];
			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, new OrderTransferGarrisonToNewArmy(empire.Index, village.GUID, converted.Select((Unit unit) => unit.GUID).ToArray(), position, StaticString.Empty, false), () => village.StandardUnits.Count == 0));
			Army army = Assert.Single(empire.GetAgency<DepartmentOfDefense>().Armies, (Army candidate) => candidate.WorldPosition == position);
			Assert.Equal(converted, army.StandardUnits);
		}

		/// <summary>
		/// The server refuses to assimilate the minor faction while the empire holds none of its
		/// villages; once the empire converted its village, the assimilation (as the minor
		/// factions' panel posts it) costs the influence the assimilation formula gives, and the
		/// faction is the empire's.
		/// </summary>
		[Fact]
		public void TheFactionOfAVillageConvertedIsAssimilated()
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			global::Empire empire = (global::Empire)playerController.Empire;
			Village village = GameVillageOrderTests.Village();
			MinorFaction faction = village.MinorEmpire.MinorFaction;
			DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
			ResearchTests.Post(playerController, new OrderTransferResources(empire.Index, "EmpirePoint", 15f), () => empire.GetPropertyValue("EmpirePointStock") == 15f);
			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(playerController, new OrderAssimilateFaction(empire.Index, faction.Name, true)));

			GameVillageOrderTests.Convert(empire, playerController, village);
			GameWorldOrderTests.RunFramesUntil(() => village.Converter == empire);
			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, new OrderAssimilateFaction(empire.Index, faction.Name, true), () => departmentOfTheInterior.IsAssimilated(faction)));
			Assert.Equal(5f, empire.GetPropertyValue("EmpirePointStock"));
		}

		/// <summary>
		/// The minor faction's village of the game.
		/// </summary>
		private static Village Village()
		{
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			return Assert.Single(Assert.Single(game.Empires.OfType<MinorEmpire>()).GetAgency<BarbarianCouncil>().Villages);
		}

		/// <summary>
		/// An army of the empire, of its settlers' design, spawned next to the village.
		/// </summary>
		private static Army ArmyNextTo(global::Empire empire, Village village)
		{
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			StaticString unitDesignName = empire.GetAgency<DepartmentOfDefense>().Armies[0].StandardUnits[0].UnitDesign.Name;
			return GameArmyOrderTests.SpawnArmy(empire, village.WorldPosition.GetNeighbours(game.World.WorldParameters).ToArray(), unitDesignName);
		}

		/// <summary>
		/// The empire takes the cultists' trait and the conversion, and its army next to the
		/// village converts it for 30 of money (the order a conversion action posts).
		/// </summary>
		private static void Convert(global::Empire empire, global::PlayerController playerController, Village village)
		{
			Army army = GameVillageOrderTests.ArmyNextTo(empire, village);
			GameWorldOrderTests.AddFactionTrait(empire, "FactionTraitCultists14");
			GameVillageOrderTests.Prepare(empire, playerController, "TechnologyDefinitionCultists5");
			OrderConvertVillage order = new OrderConvertVillage(empire.Index, army.GUID, village.WorldPosition);
			order.ConvertionCost = new IConstructionCost[] { new ConstructionCost("EmpireMoney", 30f, true, false) };
			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, order));
		}

		/// <summary>
		/// The empire gets the technology (as a quest unlocks one) and 50 of money.
		/// </summary>
		private static void Prepare(global::Empire empire, global::PlayerController playerController, StaticString technology)
		{
			DepartmentOfScience departmentOfScience = empire.GetAgency<DepartmentOfScience>();
			ResearchTests.Post(playerController, new OrderForceUnlockTechnology(empire.Index, technology), () => departmentOfScience.GetTechnologyState(technology) == DepartmentOfScience.ConstructibleElement.State.Researched);
			ResearchTests.Post(playerController, new OrderTransferResources(empire.Index, "EmpireMoney", 50f), () => empire.GetPropertyValue("EmpireMoneyStock") == 50f);
		}
	}
}
