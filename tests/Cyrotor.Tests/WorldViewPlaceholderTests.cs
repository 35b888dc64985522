using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// The world view's placeholder technique (its prefab is the engine's asset) in a game launched from the main
	/// menu: the user selects an army as a click on it selects it, acts through its panel and its cursor, and places
	/// what the city panel offers with the placement cursor; the user's clicks are the handlers called as the
	/// cursor service calls them, given the targets its picking gives.
	/// </summary>
	[Collection("Framework")]
	public class WorldViewPlaceholderTests : IDisposable
	{
		/// <summary>
		/// The user's settlers, selected as a click on them selects them, show in the army panel with the colonization
		/// among its actions; a click on its button founds the city.
		/// </summary>
		[Fact]
		public void TheSettlersSelectedShowInTheArmyPanelWhoseColonizationButtonFoundsTheCity()
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			global::Empire empire = (global::Empire)playerController.Empire;
			Army settlers = empire.GetAgency<DepartmentOfDefense>().Armies[0];
			List<string> errors = WorldViewPlaceholderTests.RecordErrors();

			Services.GetService<global::IViewService>().SelectAndCenter(settlers, true);
			MetaPanelArmy panel = Services.GetService<global::IGuiService>().GetGuiPanel<MetaPanelArmy>();
			GameWorldOrderTests.RunFramesUntil(() => panel.IsVisible && !panel.IsShowing);
			Assert.IsType<ArmyWorldCursor>(Services.GetService<ICursorService>().CurrentCursor);
			ArmyActionButton colonization = Assert.Single(panel.GetComponentsInChildren<ArmyActionButton>(true), button => button.ArmyAction != null && button.ArmyAction.Name == "ArmyActionColonization");
			Assert.True(colonization.CanExecute);

			WorldViewPlaceholderTests.Click(colonization.ActionButton);
			DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
			GameWorldOrderTests.RunFramesUntil(() => departmentOfTheInterior.Cities.Count == 1);
			Assert.Equal(settlers.WorldPosition, departmentOfTheInterior.Cities[0].WorldPosition);
			Assert.Empty(errors);
		}

		/// <summary>
		/// The settlers selected, the right click of the army cursor on a tile next to them (the tile the world camera's
		/// picking highlights, with the targets the cursor service's picking gives: none, on a plain tile) sends them
		/// there, and they walk there.
		/// </summary>
		[Fact]
		public void ASelectedArmySentByTheArmyCursorToATileWalksThere()
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			Army settlers = ((global::Empire)playerController.Empire).GetAgency<DepartmentOfDefense>().Armies[0];
			WorldPosition tile = new WorldPosition((short)(settlers.WorldPosition.Row + 1), settlers.WorldPosition.Column);
			List<string> errors = WorldViewPlaceholderTests.RecordErrors();

			Services.GetService<global::IViewService>().SelectAndCenter(settlers, true);
			ArmyWorldCursor cursor = Assert.IsType<ArmyWorldCursor>(Services.GetService<ICursorService>().CurrentCursor);
			Assert.Same(settlers, cursor.Army);
			WorldCursor.HighlightedWorldPosition = tile;
			WorldViewPlaceholderTests.Click(cursor, MouseButton.Right, Services.GetService<ICursorTargetService>().HoveredCursorTargets.ToArray());
			GameWorldOrderTests.RunFramesUntil(() => settlers.WorldPosition == tile);
			Assert.Empty(errors);
		}

		/// <summary>
		/// The point of interest improvement that the city panel offers starts its placement cursor, which highlights
		/// the point of interest of its template in the city's region (the world generator places one in each empire's
		/// region); the cancel request ends the cursor; a click where the cursor highlights nothing posts nothing; a click
		/// on the point queues the improvement there; the world screen shown again logs no error.
		/// </summary>
		[Fact]
		public void ThePlacementCursorOfAPointOfInterestImprovementQueuesItOnThePointClicked()
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			global::Empire empire = (global::Empire)playerController.Empire;
			City city = GameWorldOrderTests.Colonize(empire, playerController);
			PointOfInterest village = Assert.Single(city.Region.PointOfInterests, pointOfInterest => pointOfInterest.PointOfInterestDefinition.PointOfInterestTemplateName == "VillageVillagers");
			ConstructionQueue queue = empire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(city);
			global::IGuiService guiService = Services.GetService<global::IGuiService>();
			ICursorService cursorService = Services.GetService<ICursorService>();
			List<string> errors = WorldViewPlaceholderTests.RecordErrors();

			WorldViewPlaceholderTests.SelectOption(city);
			PointOfInterestImprovementWorldPlacementCursor cursor = Assert.IsType<PointOfInterestImprovementWorldPlacementCursor>(cursorService.CurrentCursor);
			GameObject highlight = Assert.Single(WorldViewPlaceholderTests.Highlights(cursor));
			IGlobalPositionningService globalPositionningService = ((WorldView)Services.GetService<global::IViewService>().FindByType(typeof(WorldView))).CurrentWorldViewTechnique.GetService<IGlobalPositionningService>();
			Assert.Equal(village.WorldPosition, globalPositionningService.GetWorldPosition(highlight.transform.position));
			GameWorldScreen worldScreen = guiService.GetGuiPanel<GameWorldScreen>();
			Assert.True(worldScreen.HandleCancelRequest());
			Assert.IsType<WorldCursor>(cursorService.CurrentCursor);

			WorldViewPlaceholderTests.SelectOption(city);
			cursor = Assert.IsType<PointOfInterestImprovementWorldPlacementCursor>(cursorService.CurrentCursor);
			WorldViewPlaceholderTests.Hover(cursor);
			WorldViewPlaceholderTests.Click(cursor, MouseButton.Left, new Cyrotor.Unity.View.CursorTarget[0]);
			WorldViewPlaceholderTests.RunFrames();
			Assert.Equal(0, queue.Length);

			WorldViewPlaceholderTests.SelectOption(city);
			cursor = Assert.IsType<PointOfInterestImprovementWorldPlacementCursor>(cursorService.CurrentCursor);
			Cyrotor.Unity.View.CursorTarget target = Assert.Single(WorldViewPlaceholderTests.Highlights(cursor)).GetComponent<Cyrotor.Unity.View.CursorTarget>();
			WorldViewPlaceholderTests.Hover(cursor, target);
			WorldViewPlaceholderTests.Click(cursor, MouseButton.Left, new Cyrotor.Unity.View.CursorTarget[] { target });
			GameWorldOrderTests.RunFramesUntil(() => queue.Length == 1);
			Assert.Equal("PointOfInterestImprovementVillageVillagers", (string)queue.Peek().ConstructibleElement.Name);
			Assert.Equal(village.WorldPosition, queue.Peek().WorldPosition);

			worldScreen.Hide(true);
			guiService.Show(typeof(GameWorldScreen));
			GameWorldOrderTests.RunFramesUntil(() => worldScreen.IsVisible && !worldScreen.IsShowing);
			Assert.Empty(errors);
		}

		/// <summary>
		/// The user's settlers attack the AI's: the encounter, selected as its notification selects it, is found among
		/// the world's entities that the technique's factory made (its world encounter), whose cursor target is
		/// selected, without an error.
		/// </summary>
		[Fact]
		public void AnEncounterSelectedAsItsNotificationSelectsItLogsNoError()
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			global::Game game = (global::Game)Services.GetService<Cyrotor.Unity.Game.IGameService>().Game;
			Army attacker = game.Empires[0].GetAgency<DepartmentOfDefense>().Armies[0];
			Army defender = game.Empires[1].GetAgency<DepartmentOfDefense>().Armies[0];
			EncounterTests.MoveNextTo(game, attacker, defender);
			Ticket ticket;
			new ArmyAction_Attack().Execute(attacker, playerController, out ticket, null, defender);
			IEncounterRepositoryService encounterRepositoryService = game.Services.GetService<IEncounterRepositoryService>();
			GameWorldOrderTests.RunFramesUntil(() => encounterRepositoryService.Count > 0);
			List<string> errors = WorldViewPlaceholderTests.RecordErrors();

			Encounter encounter = encounterRepositoryService.First();
			Services.GetService<global::IViewService>().SelectAndCenter(encounter);
			WorldViewPlaceholderTests.RunFrames();
			Assert.Contains(Services.GetService<ICursorTargetService>().SelectedCursorTargets, target => target is EncounterWorldCursorTarget && target.GetComponent<WorldEncounter>().Encounter == encounter);
			Assert.Empty(errors);
		}

		/// <summary>
		/// The technique's factory igniting a world entity of the user's settlers, the repository removing them before
		/// the ignite ends: the world entity is not kept for them.
		/// </summary>
		[Fact]
		public void AnEntityRemovedWhileItsWorldEntityIgnitesKeepsNoWorldEntity()
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			Army settlers = ((global::Empire)playerController.Empire).GetAgency<DepartmentOfDefense>().Armies[0];
			DefaultWorldEntityFactory factory = (DefaultWorldEntityFactory)((WorldView)Services.GetService<global::IViewService>().FindByType(typeof(WorldView))).CurrentWorldViewTechnique.GetService<global::IWorldEntityFactoryService>();
			IEnumerator instanciate = (IEnumerator)typeof(DefaultWorldEntityFactory).GetMethod("InstanciateWorldEntity", BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(IGameEntity) }, null).Invoke(factory, new object[] { settlers });

			Assert.True(instanciate.MoveNext());
			((global::Game)Services.GetService<Cyrotor.Unity.Game.IGameService>().Game).Services.GetService<IGameEntityRepositoryService>().Unregister(settlers);
			new UnityCoroutine((IEnumerator)instanciate.Current).RunUntilIsFinished();
			instanciate.MoveNext();
			Assert.False(factory.Contains(settlers.GUID));
		}

		public void Dispose()
		{
			UnityEngine.Application.logMessageReceived -= WorldViewPlaceholderTests.logged;
			GameWorldOrderTests.QuitToTheMainMenu();
		}

		private static UnityEngine.Application.LogCallback logged;

		/// <summary>
		/// The errors, exceptions and failed asserts logged from now on, until the test ends.
		/// </summary>
		private static List<string> RecordErrors()
		{
			List<string> errors = new List<string>();
			WorldViewPlaceholderTests.logged = delegate(string condition, string stackTrace, LogType type)
			{
				if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
				{
					errors.Add(condition + " " + stackTrace);
				}
			};
			UnityEngine.Application.logMessageReceived += WorldViewPlaceholderTests.logged;
			return errors;
		}

		/// <summary>
		/// The city selected as a click on it selects it, a click on the point of interest improvement that its panel
		/// offers.
		/// </summary>
		private static void SelectOption(City city)
		{
			// The user clicks once the city panel, hidden as the cursor started, is gone.
			MetaPanelCity panel = Services.GetService<global::IGuiService>().GetGuiPanel<MetaPanelCity>();
			GameWorldOrderTests.RunFramesUntil(() => !panel.IsHiding);
			Services.GetService<global::IViewService>().SelectAndCenter(city, true);
			AgeTransform options = panel.GetComponentInChildren<CityOptionsPanel>(true).OptionsTable;
			Func<AgeControlButton> offered = () => options.GetChildren().Where(child => child.Visible).Select(child => child.GetComponent<AgeControlButton>()).SingleOrDefault(button => button.OnActivateDataObject is PointOfInterestImprovementDefinition);
			WorldViewPlaceholderTests.RunFrames();
			GameWorldOrderTests.RunFramesUntil(() => panel.IsVisible && !panel.IsShowing && offered() != null);
			WorldViewPlaceholderTests.Click(offered());
		}

		/// <summary>
		/// What the placement cursor highlights (the objects it places on the points it allows).
		/// </summary>
		private static List<GameObject> Highlights(WorldPlacementCursor cursor)
		{
			return (List<GameObject>)typeof(WorldPlacementCursor).GetField("gameObjects", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(cursor);
		}

		private static void RunFrames()
		{
			for (int frame = 0; frame < 30; frame++)
			{
				PlayerLoop.RunFrame();
			}
		}

		/// <summary>
		/// The mouse over the targets given (none: over the ground): the cursor service highlights those the cursor
		/// accepts and tells the cursor.
		/// </summary>
		private static void Hover(Cyrotor.Unity.View.Cursor cursor, params Cyrotor.Unity.View.CursorTarget[] hovered)
		{
			List<Cyrotor.Unity.View.CursorTarget> highlighted = hovered.Where(cursor.ValidateHighlight).ToList();
			typeof(Cyrotor.Unity.View.CursorManager).GetMethod("SetHighlight", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Services.GetService<ICursorService>(), new object[] { highlighted });
			typeof(Cyrotor.Unity.View.Cursor).GetMethod("NotifyHighlightChanged", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(cursor, new object[] { hovered, highlighted });
		}

		/// <summary>
		/// A click of the cursor on the targets that the cursor service's picking gives, as the service clicks it.
		/// </summary>
		private static void Click(Cyrotor.Unity.View.Cursor cursor, MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] hovered)
		{
			typeof(Cyrotor.Unity.View.Cursor).GetMethod("MouseClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(cursor, new object[] { mouseButton, hovered });
		}

		/// <summary>
		/// A left click on the button: pressed, then released.
		/// </summary>
		private static void Click(AgeControlButton button)
		{
			AgeMouseEventData mouseEventData = new AgeMouseEventData { MouseButtonIndex = 0 };
			button.MouseDown(mouseEventData);
			button.MouseUp(mouseEventData);
		}
	}
}
