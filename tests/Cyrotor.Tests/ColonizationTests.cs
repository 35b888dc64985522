using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.View;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// The expansion beyond the first city, in a new game launched as the program launches one, on the shipped
	/// data: a settler built in a city leaves its garrison in an army and founds a second city in a region that no
	/// city holds, the user's and the AI's.
	/// </summary>
	[Collection("Framework")]
	public class ColonizationTests : IDisposable
	{
		/// <summary>
		/// The user's city builds a settler (queued as the AI queues one, by the design), which joins its garrison;
		/// moved out of the garrison by the create control of the city panel's garrison into a new army on a tile next
		/// to the city (the new army selected, as the control selects it), the settler, sent by the army cursor, walks to
		/// a tile of the region that no city holds (the AI's city holding its own) and founds a second city there, by
		/// the colonization's own rules.
		/// </summary>
		[Fact]
		public void ASettlerMovedOutOfTheGarrisonWalksToAFreeRegionAndFoundsASecondCity()
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			global::Empire empire = (global::Empire)playerController.Empire;
			City city = GameWorldOrderTests.Colonize(empire, playerController);
			ColonizationTests.EndTurn(playerController, city);
			Unit settler = Assert.Single(city.StandardUnits);
			Assert.Equal("UnitDesignSettler", settler.UnitDesign.Name.ToString());

			// The city selected as a click on it selects it: its garrison panel selects the settler; its create control.
			Services.GetService<global::IViewService>().SelectAndCenter(city, true);
			CityGarrisonPanel garrisonPanel = Services.GetService<global::IGuiService>().GetGuiPanel<MetaPanelCity>().GetComponentInChildren<CityGarrisonPanel>(true);
			GameWorldOrderTests.RunFramesUntil(() => garrisonPanel.City == city && garrisonPanel.SelectUnits.Contains(settler));
			garrisonPanel.gameObject.SendMessage("OnCreateCB", garrisonPanel.CreateButton.gameObject, UnityEngine.SendMessageOptions.RequireReceiver);
			GameWorldOrderTests.RunFramesUntil(() => empire.GetAgency<DepartmentOfDefense>().Armies.Count == 1 && Services.GetService<ICursorService>().CurrentCursor is ArmyWorldCursor);
			Army army = Assert.Single(empire.GetAgency<DepartmentOfDefense>().Armies);
			Assert.Same(army, ((ArmyWorldCursor)Services.GetService<ICursorService>().CurrentCursor).Army);
			Assert.Empty(city.StandardUnits);
			IWorldPositionningService worldPositionningService = game.Services.GetService<IWorldPositionningService>();
			Assert.Equal(1, worldPositionningService.GetDistance(city.WorldPosition, army.WorldPosition));

			GameWorldOrderTests.RunFramesUntil(() => ResearchTests.OtherEmpire(empire).GetAgency<DepartmentOfTheInterior>().Cities.Count > 0);
			Region free = game.World.Regions.First((Region region) => region.IsLand && region.City == null);
			WorldPosition site = free.WorldPositions.Where((WorldPosition position) => worldPositionningService.IsConstructible(position, WorldPositionning.PreventsDistrictTypeCenterConstruction, 0)).OrderBy((WorldPosition position) => worldPositionningService.GetDistance(position, army.WorldPosition)).First();
			DepartmentOfTransportation departmentOfTransportation = empire.GetAgency<DepartmentOfTransportation>();
			Func<bool> standing = () => !departmentOfTransportation.ArmiesWithPendingGoToInstructions.Exists((ArmyGoToInstruction match) => match.ArmyGUID == army.GUID && match.IsMoving);
			// The army cursor's right click on the site (the tile the world camera's picking highlights, no target on a
			// plain tile) sends the army there; each turn's move is walked to its end before the turn is ended.
			WorldPosition start = army.WorldPosition;
			WorldCursor.HighlightedWorldPosition = site;
			typeof(Cursor).GetMethod("MouseClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(Services.GetService<ICursorService>().CurrentCursor, new object[] { MouseButton.Right, Services.GetService<ICursorTargetService>().HoveredCursorTargets.ToArray() });
			ArmyTurnTests.RunUntil(() => army.WorldPosition != start);
			ArmyTurnTests.RunUntil(standing);
			for (int turn = 0; turn < 4 && army.WorldPosition != site; turn++)
			{
				ColonizationTests.EndTurn(playerController, city);
				ArmyTurnTests.RunUntil(standing);
			}

			Assert.Equal(site, army.WorldPosition);
			ArmyAction colonization = Databases.GetDatabase<ArmyAction>(false).GetValue("ArmyActionColonization");
			List<StaticString> failures = new List<StaticString>();
			Assert.True(colonization.CanExecute(army, ref failures), string.Join(", ", failures));
			Ticket ticket;
			colonization.Execute(army, playerController, out ticket, null);
			DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
			GameWorldOrderTests.RunFramesUntil(() => departmentOfTheInterior.Cities.Count == 2);
			Assert.Equal(free, departmentOfTheInterior.Cities.Single((City match) => match != city).Region);
			Assert.Empty(empire.GetAgency<DepartmentOfDefense>().Armies);
		}

		/// <summary>
		/// The user's city holding the user's region, one region is left free: a settler that waits in the AI's city
		/// (given by the server as the AI's city founded) leaves the city's garrison in an army and founds the AI's
		/// second city there, over the turns the user ends; meanwhile the AI queues no further settler: it never holds
		/// more settlers (in its armies, waiting in its garrison or queued) than there are regions left to colonize.
		/// </summary>
		[Fact]
		public void TheAIsSettlerLeavesItsCityInAnArmyAndFoundsASecondCity()
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			City userCity = GameWorldOrderTests.Colonize((global::Empire)playerController.Empire, playerController);
			MajorEmpire aiEmpire = ResearchTests.OtherEmpire((global::Empire)playerController.Empire);
			DepartmentOfTheInterior departmentOfTheInterior = aiEmpire.GetAgency<DepartmentOfTheInterior>();
			DepartmentOfIndustry departmentOfIndustry = aiEmpire.GetAgency<DepartmentOfIndustry>();
			ColonizationTests.EndTurn(playerController, userCity);
			GameWorldOrderTests.RunFramesUntil(() => departmentOfTheInterior.Cities.Count == 1);
			City city = departmentOfTheInterior.Cities[0];
			aiEmpire.PlayerControllers.Server.PostOrder(new OrderSpawnUnit(aiEmpire.Index, 0, false, "UnitDesignSettler", city.GUID, true));
			GameWorldOrderTests.RunFramesUntil(() => city.StandardUnits.Count == 1);
			Func<Unit, bool> isSettler = (Unit unit) => unit.UnitDesign.Name == "UnitDesignSettler";
			bool settlerArmy = false;
			for (int turn = 0; turn < 16 && departmentOfTheInterior.Cities.Count < 2; turn++)
			{
				ColonizationTests.EndTurn(playerController, userCity);
				settlerArmy |= departmentOfTheInterior.Cities.Count == 1 && aiEmpire.GetAgency<DepartmentOfDefense>().Armies.Any((Army army) => army.StandardUnits.Any(isSettler));
				int settlers = aiEmpire.GetAgency<DepartmentOfDefense>().Armies.Sum((Army army) => army.StandardUnits.Count(isSettler));
				foreach (City aiCity in departmentOfTheInterior.Cities)
				{
					settlers += aiCity.StandardUnits.Count(isSettler) + departmentOfIndustry.GetConstructionQueue(aiCity).PendingConstructions.Count((Construction construction) => construction.ConstructibleElement.Name.ToString().StartsWith("UnitDesignSettler"));
				}

				Assert.True(settlers <= game.World.Regions.Count((Region region) => region.IsLand && region.City == null), string.Format("turn {0}: {1} settlers", game.Turn, settlers));
			}

			Assert.Equal(2, departmentOfTheInterior.Cities.Count);
			Assert.True(settlerArmy);
		}

		/// <summary>
		/// Ends the turn as ResearchTests.EndTurn does; an idle city of the user's holds the turn's end, so it is
		/// first given a settler to build (queued by its design, as the AI queues one).
		/// </summary>
		private static void EndTurn(global::PlayerController playerController, City city)
		{
			global::Empire empire = (global::Empire)playerController.Empire;
			if (empire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(city).Length == 0)
			{
				UnitDesign settlerDesign = empire.GetAgency<DepartmentOfDefense>().UnitDesignDatabase.GetAvailableUnitDesignsAsEnumerable().First((UnitDesign design) => design.Name == "UnitDesignSettler");
				Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, new OrderQueueConstruction(empire.Index, city.GUID, settlerDesign, string.Empty)));
			}

			ResearchTests.EndTurn();
		}

		/// <summary>
		/// The player goes back to the main menu, which closes the game's session.
		/// </summary>
		public void Dispose()
		{
			GameWorldOrderTests.QuitToTheMainMenu();
		}
	}
}
