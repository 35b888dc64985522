using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// What an army does for its empire's units and cities, and an army's journey cut short, in a
	/// game launched as the program launches one.
	/// </summary>
	[Collection("Framework")]
	public class GameArmyOrderTests : IDisposable
	{
		/// <summary>
		/// The player goes back to the main menu, which closes the game's session.
		/// </summary>
		public void Dispose()
		{
			GameWorldOrderTests.QuitToTheMainMenu();
		}

		/// <summary>
		/// The settlers, healers here, heal through their army action the wounded units of the
		/// empire's army that stands next to them.
		/// </summary>
		[Fact]
		public void AnArmyHealsTheUnitsOfTheArmyNextToIt()
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			global::Empire empire = (global::Empire)playerController.Empire;
			Army healers = empire.GetAgency<DepartmentOfDefense>().Armies[0];
			Army wounded = GameArmyOrderTests.SpawnArmy(empire, healers.WorldPosition.GetNeighbours(((global::Game)Services.GetService<IGameService>().Game).World.WorldParameters).ToArray(), healers.StandardUnits[0].UnitDesign.Name);
			Unit unit = wounded.StandardUnits[0];
			unit.SetPropertyBaseValue(SimulationProperties.Health, 4f);
			unit.Refresh(false);
			healers.StandardUnits[0].AddDescriptor(GameArmyOrderTests.Descriptor("<SimulationDescriptor Name='ArmyOrderTestsHealer'><SimulationPropertyDescriptors><SimulationPropertyDescriptor Name='HealingPower' BaseValue='0.5'/><SimulationPropertyDescriptor Name='HealingCostMultiplier' BaseValue='0'/></SimulationPropertyDescriptors></SimulationDescriptor>"), false);
			healers.Refresh(true);

			Ticket ticket;
			Databases.GetDatabase<ArmyAction>(false).GetValue("ArmyActionHeal").Execute(healers, playerController, out ticket, null, wounded);
			GameWorldOrderTests.RunFramesUntil(() => unit.GetPropertyValue(SimulationProperties.Health) > 4f);
			Assert.Equal(9f, unit.GetPropertyValue(SimulationProperties.Health));
		}

		/// <summary>
		/// The server refuses healing by an army that does not stand next to the units, or whose
		/// empire is no friend of theirs.
		/// </summary>
		[Fact]
		public void OnlyAFriendlyArmyNextToTheUnitsHealsThem()
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			global::Empire empire = (global::Empire)playerController.Empire;
			Army wounded = empire.GetAgency<DepartmentOfDefense>().Armies[0];
			global::Empire other = game.Empires[1];
			Army otherSettlers = other.GetAgency<DepartmentOfDefense>().Armies[0];
			Army farHealers = GameArmyOrderTests.SpawnArmy(empire, otherSettlers.WorldPosition.GetNeighbours(game.World.WorldParameters).ToArray(), wounded.StandardUnits[0].UnitDesign.Name);
			Army nearHealers = GameArmyOrderTests.SpawnArmy(other, wounded.WorldPosition.GetNeighbours(game.World.WorldParameters).ToArray(), wounded.StandardUnits[0].UnitDesign.Name);

			foreach (Army healers in new Army[] { farHealers, nearHealers })
			{
				OrderHealUnitsThroughArmy order = new OrderHealUnitsThroughArmy(empire.Index, wounded.Units, 0.5f);
				order.ArmyGUID = healers.GUID;
				Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(healers.Empire.PlayerControllers.Server, order));
			}
		}

		/// <summary>
		/// An army standing in its empire's city raises the city's defense by the amount, up to its
		/// maximum.
		/// </summary>
		[Fact]
		public void AnArmyFortifiesTheCityItStandsIn()
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			global::Empire empire = (global::Empire)playerController.Empire;
			Army settlers = empire.GetAgency<DepartmentOfDefense>().Armies[0];
			StaticString unitDesignName = settlers.StandardUnits[0].UnitDesign.Name;
			City city = GameWorldOrderTests.Colonize(empire, playerController);
			city.AddDescriptor(GameArmyOrderTests.Descriptor("<SimulationDescriptor Name='ArmyOrderTestsWalls'><SimulationPropertyDescriptors><SimulationPropertyDescriptor Name='CityDefensePoint' BaseValue='10'/><SimulationPropertyDescriptor Name='MaximumCityDefensePoint' BaseValue='25'/></SimulationPropertyDescriptors></SimulationDescriptor>"), false);
			city.Refresh(true);
			Army army = GameArmyOrderTests.SpawnArmy(empire, new WorldPosition[] { city.WorldPosition }, unitDesignName);

			OrderFortifyCityDefensesThroughArmy order = new OrderFortifyCityDefensesThroughArmy(empire.Index, city.GUID, 10f);
			order.ArmyGUID = army.GUID;
			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, order));
			GameWorldOrderTests.RunFramesUntil(() => city.GetPropertyValue(SimulationProperties.CityDefensePoint) > 10f);
			Assert.Equal(20f, city.GetPropertyValue(SimulationProperties.CityDefensePoint));
			order = new OrderFortifyCityDefensesThroughArmy(empire.Index, city.GUID, 10f);
			order.ArmyGUID = army.GUID;
			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, order));
			GameWorldOrderTests.RunFramesUntil(() => city.GetPropertyValue(SimulationProperties.CityDefensePoint) > 20f);
			Assert.Equal(25f, city.GetPropertyValue(SimulationProperties.CityDefensePoint));
		}

		/// <summary>
		/// An army sent far away makes its way for the turn; its move cancelled, it stays where it
		/// stands at the next turn, and may not be stopped twice.
		/// </summary>
		[Fact]
		public void AMoveCancelledStopsTheArmyWhereItStands()
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			global::Empire empire = (global::Empire)playerController.Empire;
			Army settlers = empire.GetAgency<DepartmentOfDefense>().Armies[0];
			WorldPosition start = settlers.WorldPosition;
			WorldPosition destination = new WorldPosition(start.Row, (short)(game.World.WorldParameters.Columns - 2));

			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, new OrderGoTo(empire.Index, settlers.GUID, destination)));
			GameWorldOrderTests.RunFramesUntil(() => settlers.WorldPosition != start);
			WorldPosition stop = settlers.WorldPosition;
			Assert.NotEqual(destination, stop);

			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, new OrderCancelMove(empire.Index, settlers)));
			GameWorldOrderTests.RunFramesUntil(() => empire.GetAgency<DepartmentOfTransportation>().ArmiesWithPendingGoToInstructions.Count == 0);
			Assert.Null(settlers.WorldPath);
			ResearchTests.EndTurn();
			Assert.Equal(stop, settlers.WorldPosition);
			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(playerController, new OrderCancelMove(empire.Index, settlers)));
		}

		/// <summary>
		/// An army of the empire, of a unit of the design, spawned (as a quest spawns one) on the
		/// first free tile of those wanted.
		/// </summary>
		internal static Army SpawnArmy(global::Empire empire, WorldPosition[] wantedPositions, StaticString unitDesignName)
		{
			DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
			Army[] armies = departmentOfDefense.Armies.ToArray();
			OrderSpawnArmy order = new OrderSpawnArmy(empire.Index, wantedPositions, unitDesignName);
			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(empire.PlayerControllers.Server, order));
			GameWorldOrderTests.RunFramesUntil(() => departmentOfDefense.Armies.Count > armies.Length);
			return departmentOfDefense.Armies.First((Army candidate) => !armies.Contains(candidate));
		}

		internal static SimulationDescriptor Descriptor(string xml)
		{
			return (SimulationDescriptor)new XmlSerializer(typeof(SimulationDescriptor)).Deserialize(new StringReader(xml));
		}
	}
}
