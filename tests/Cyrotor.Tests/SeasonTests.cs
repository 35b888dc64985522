using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// The seasons of a game launched as the program launches one, on the seasons the Vanilla module
	/// ships, and the server's turn begin that changes them.
	/// </summary>
	[Collection("Framework")]
	public class SeasonTests
	{
		/// <summary>
		/// The game begins in the starting summer, which lasts the turns its duration curve gives (6,
		/// from turn 0: it ends as turn 7 begins). Over the turns ended as the end-turn button ends
		/// them, the server's turn begin runs to its end each turn (no exception stops it, and the
		/// departments' passes that follow the seasons update the cities' militia), and the winter
		/// follows the summer on its end turn, told to the season's listeners.
		/// </summary>
		[Fact]
		public void TheSummerGivesWayToTheWinterAndTheServersTurnBeginRunsToItsEnd()
		{
			List<string> stopped = new List<string>();
			Action<Diagnostics.LogMessage> logged = message =>
			{
				if (message.Type == Diagnostics.LogType.Error && message.Message.Contains("GameServerState_Turn_Begin"))
				{
					stopped.Add(message.Message);
				}
			};
			List<string> changes = new List<string>();
			EventHandler<SeasonChangeEventArgs> seasonChange = (object sender, SeasonChangeEventArgs e) => changes.Add((e.OldSeason == null ? "-" : (string)e.OldSeason.SeasonDefinition.Name) + " > " + (string)e.NewSeason.SeasonDefinition.Name);
			Diagnostics.MessageLogged += logged;
			ISeasonService seasonService = null;
			try
			{
				global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
				global::Game game = (global::Game)Services.GetService<IGameService>().Game;
				DepartmentOfTheInterior departmentOfTheInterior = ((global::Empire)playerController.Empire).GetAgency<DepartmentOfTheInterior>();
				seasonService = game.Services.GetService<ISeasonService>();
				seasonService.SeasonChange += seasonChange;
				Season summer = seasonService.GetCurrentSeason();
				Assert.Equal("VanillaSummer", (string)summer.SeasonDefinition.Name);
				Assert.Equal(0, summer.StartTurn);
				int endTurn = summer.EndTurn;
				Assert.Equal(7, endTurn);

				while (game.Turn < endTurn)
				{
					ResearchTests.EndTurn();
					Assert.Equal(game.Turn, departmentOfTheInterior.TurnWhenMilitiaWasLastUpdated);
				}

				Season winter = seasonService.GetCurrentSeason();
				Assert.Equal("VanillaWinter", (string)winter.SeasonDefinition.Name);
				Assert.Equal(Season.ReadOnlyWinter, (StaticString)winter.SeasonDefinition.SeasonType);
				Assert.Equal(7, winter.StartTurn);
				Assert.Equal(new[] { "VanillaSummer > VanillaWinter" }, changes);
				Assert.Empty(stopped);
			}
			finally
			{
				Diagnostics.MessageLogged -= logged;
				if (seasonService != null)
				{
					seasonService.SeasonChange -= seasonChange;
				}

				GameWorldOrderTests.QuitToTheMainMenu();
			}
		}

		/// <summary>
		/// A season with no following season (a heat wave's) gives the chance of the curve it is asked for.
		/// </summary>
		[Fact]
		public void ASeasonWithNoFollowingSeasonGivesTheChanceOfTheCurveAskedFor()
		{
			GameManagerTests.Start();
			AnimationCurve curve = Databases.GetDatabase<AnimationCurve>(false).GetValue("SeasonDurationSummer");
			Season season = new Season(new SeasonDefinition());
			Assert.Equal(0.5 + curve.EvaluateWithScaledAxis(3, 1f, 1f), season.GetCurrentChanceOfOccurence(3, 1f, 0.5, new Cyrotor.Unity.Xml.XmlNamedReference("SeasonDurationSummer")));
		}
	}
}
