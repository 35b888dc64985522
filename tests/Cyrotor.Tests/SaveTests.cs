using System;
using System.IO;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Xunit;

namespace Cyrotor.Tests
{
	using Path = System.IO.Path;

	/// <summary>
	/// A game saved and loaded back through the program as it saves and loads one keeps its world's
	/// game entities: the user's armies and cities, the minor empire's villages.
	/// </summary>
	[Collection("Framework")]
	public class SaveTests : IDisposable
	{
		/// <summary>
		/// The player goes back to the main menu, which closes the game's session.
		/// </summary>
		public void Dispose()
		{
			GameWorldOrderTests.QuitToTheMainMenu();
		}

		[Fact]
		public void AGameSavedAndLoadedBackKeepsTheUsersArmyAndCityAndTheVillagesAtTheirPlaces()
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			global::Empire empire = (global::Empire)playerController.Empire;
			Army settlers = Assert.Single(empire.GetAgency<DepartmentOfDefense>().Armies);
			GameEntityGUID settlersGUID = settlers.GUID;
			WorldPosition settlersPosition = settlers.WorldPosition;
			StaticString[] settlersDesigns = settlers.StandardUnits.Select(unit => unit.UnitDesign.Name).ToArray();
			GameSaveDescriptor withArmy = SaveTests.Save("SaveTestsArmy");
			City city = GameWorldOrderTests.Colonize(empire, playerController);
			GameEntityGUID cityGUID = city.GUID;
			int regionIndex = city.Region.Index;
			WorldPosition[] districtPositions = city.Districts.Select(district => district.WorldPosition).ToArray();
			object[] villages = SaveTests.GetVillages();
			GameSaveDescriptor withCity = SaveTests.Save("SaveTestsCity");

			GameManagerTests.Launch(withArmy);
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			Army army = Assert.Single(game.Empires[0].GetAgency<DepartmentOfDefense>().Armies);
			Assert.Equal(settlersGUID, army.GUID);
			Assert.Equal(settlersPosition, army.WorldPosition);
			Assert.Equal(settlersDesigns, army.StandardUnits.Select(unit => unit.UnitDesign.Name));
			Assert.Same(army, ((Cyrotor.Utilities.Maps.GridMap<Army>)game.World.Atlas.GetMap(WorldAtlas.Maps.Armies)).GetValue(army.WorldPosition));

			// The session gets back the lobby data the save kept: the user plays the user's empire on.
			Assert.Same(game.Empires[0], game.Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController.Empire);
			ResearchTests.EndTurn();

			GameManagerTests.Launch(withCity);
			game = (global::Game)Services.GetService<IGameService>().Game;
			Assert.Empty(game.Empires[0].GetAgency<DepartmentOfDefense>().Armies);
			City loadedCity = Assert.Single(game.Empires[0].GetAgency<DepartmentOfTheInterior>().Cities);
			Assert.Equal(cityGUID, loadedCity.GUID);
			Assert.Equal(districtPositions[0], loadedCity.WorldPosition);
			Assert.Equal(districtPositions, loadedCity.Districts.Select(district => district.WorldPosition));
			Assert.Equal(1f, loadedCity.Ownership[0]);
			Assert.Same(loadedCity, game.World.Regions[regionIndex].City);
			Assert.Same(loadedCity, game.Services.GetService<IGameEntityRepositoryService>()[cityGUID]);
			Assert.Equal(villages, SaveTests.GetVillages());
		}

		/// <summary>
		/// The autosave written as a turn begins shows as the english title and its turn, and its
		/// file, in the save folder, is named after its title.
		/// </summary>
		[Fact]
		public void TheAutosaveOfATurnsStartShowsItsLocalizedTitleAndItsFileIsNamedAfterIt()
		{
			GameWorldOrderTests.LaunchGameToTheFirstTurn();
			ResearchTests.EndTurn();
			global::Session session = (global::Session)Services.GetService<Cyrotor.Unity.Session.ISessionService>().Session;
			GameSaveDescriptor autosave = ((GameServer)session.GameServer).LastAutoGameSaveDescriptor;
			Assert.Equal(1, autosave.Turn);
			Assert.Equal("Autosave (turn 2)", autosave.TitleWithTurn);
			Assert.Equal(Path.Combine(Cyrotor.Unity.Framework.Application.GameSaveDirectory, autosave.Title + ".sav"), autosave.SourceFileName);
			Assert.True(File.Exists(autosave.SourceFileName));

			// A game on one computer sends the autosave to no client, so the current save stays the autosave.
			Assert.Same(autosave, Services.GetService<IGameSerializationService>().GameSaveDescriptor);
		}

		private static object[] GetVillages()
		{
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			return game.Empires.OfType<MinorEmpire>().SelectMany(minor => minor.GetAgency<BarbarianCouncil>().Villages).Select(village => (object)Tuple.Create(village.GUID, village.WorldPosition, village.StandardUnits.Count)).ToArray();
		}

		private static GameSaveDescriptor Save(string title)
		{
			IGameSerializationService gameSerializationService = Services.GetService<IGameSerializationService>();
			string path = Path.Combine(Cyrotor.Unity.Framework.Application.GameSaveDirectory, title + ".sav");
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			GameManagerTests.Run(gameSerializationService.SaveGameAsync(title, path));
			GameSaveDescriptor saved;
			Assert.True(gameSerializationService.TryExtractGameSaveDescriptorFromFile(path, out saved, false));
			return saved;
		}
	}
}
