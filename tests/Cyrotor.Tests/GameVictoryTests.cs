using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// The victory conditions of a game launched as the program launches one: the victory manager
	/// checks them for the empires, keeps their progression, raises their alerts, and writes the
	/// victories in the session's lobby data.
	/// </summary>
	[Collection("Framework")]
	public class GameVictoryTests : System.IDisposable
	{
		/// <summary>
		/// The player goes back to the main menu, which closes the game's session.
		/// </summary>
		public void Dispose()
		{
			GameWorldOrderTests.QuitToTheMainMenu();
		}

		/// <summary>
		/// A condition of the data's expression kind (a turn to reach, told one turn before):
		/// progression and alert as the data gives them, once; the victory of each empire that meets
		/// it, in the lobby's "Victory" data, and no other check once won; a condition the lobby
		/// turns off is not enabled.
		/// </summary>
		[Fact]
		public void AConditionOfTheDataIsMetAtItsExpressionAndAlertsOnceAtItsProgress()
		{
			ResearchTests.LaunchGame();
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			VictoryManager victoryManager = Assert.IsType<VictoryManager>(game.Services.GetService<IVictoryManagementService>());
			Cyrotor.Unity.Session.Session session = Services.GetService<ISessionService>().Session;
			MajorEmpire[] majorEmpires = game.Empires.OfType<MajorEmpire>().ToArray();
			List<EventVictoryConditionAlert> alerts = new List<EventVictoryConditionAlert>();
			List<VictoryConditionRaisedEventArgs> raised = new List<VictoryConditionRaisedEventArgs>();
			System.EventHandler<EventRaiseEventArgs> eventRaise = (sender, e) => { if (e.RaisedEvent is EventVictoryConditionAlert) alerts.Add((EventVictoryConditionAlert)e.RaisedEvent); };
			Services.GetService<IEventService>().EventRaise += eventRaise;
			victoryManager.VictoryConditionRaised += (sender, e) => raised.Add(e);
			int revision = Databases.CurrentRevision;
			Databases.Commit();
			try
			{
				InterpreterBasedVictoryCondition condition = GameVictoryTests.CreateTurnCondition("VictoryTestsTurn", 3);
				Databases.GetDatabase<VictoryCondition>(false).Add(condition);

				Assert.False(condition.Evaluate(majorEmpires[0], game, 2));
				Assert.True(condition.Evaluate(majorEmpires[0], game, 3));
				victoryManager.CheckForAlerts(1);
				Assert.Empty(alerts);
				Assert.Equal(new[] { 1f }, majorEmpires[0].VictoryConditionStatuses[condition.Name].Variables);
				victoryManager.CheckForAlerts(2);
				victoryManager.CheckForAlerts(3);
				EventVictoryConditionAlert alert = alerts.First((EventVictoryConditionAlert match) => match.Empire == majorEmpires[0]);
				Assert.Equal(majorEmpires.Length, alerts.Count);
				Assert.Equal(new[] { 2f }, alert.VictoryConditionStatus.Variables);

				victoryManager.CheckForVictoryConditions(2);
				Assert.Empty(raised);
				victoryManager.CheckForVictoryConditions(3);
				Assert.Equal(majorEmpires, raised.Select((VictoryConditionRaisedEventArgs e) => (MajorEmpire)e.Empire));
				Assert.True(victoryManager.HasAlreadyWon);
				Assert.Contains("VictoryTestsTurn,0", session.GetLobbyData<string>(VictoryCondition.ReadOnlyVictory, null).Split('&'));
				Assert.Same(condition, EmpireInfo.Read(session, 0).VictoryConditions.Single());
				victoryManager.CheckForVictoryConditions(4);
				Assert.Equal(majorEmpires.Length, raised.Count);

				Assert.Contains(condition, victoryManager.VictoryConditionsFilteredThisGame);
				session.SetLobbyData(condition.Name, false, true);
				Assert.DoesNotContain(condition, victoryManager.VictoryConditionsEnabledThisGame);
			}
			finally
			{
				Databases.RollbackTo(revision);
				victoryManager.HasAlreadyWon = false;
				Services.GetService<IEventService>().EventRaise -= eventRaise;
			}
		}

		/// <summary>
		/// An empire that meets a condition of the data (here, one of the expression kind that the
		/// test adds: reaching turn 2) wins as the turn ends: its alert comes at the progress the
		/// data gives (turn 1), and at the next turn's end the server leads the clients to the end
		/// of the game, which the user's empire has won.
		/// </summary>
		[Fact]
		public void AnEmpireMeetingAConditionOfTheDataWinsAtTheTurnsEnd()
		{
			global::PlayerController playerController = ResearchTests.LaunchGame();
			global::Session session = (global::Session)Services.GetService<ISessionService>().Session;
			List<EventVictoryConditionAlert> alerts = new List<EventVictoryConditionAlert>();
			System.EventHandler<EventRaiseEventArgs> eventRaise = (sender, e) => { if (e.RaisedEvent is EventVictoryConditionAlert) alerts.Add((EventVictoryConditionAlert)e.RaisedEvent); };
			Services.GetService<IEventService>().EventRaise += eventRaise;
			int revision = Databases.CurrentRevision;
			Databases.Commit();
			try
			{
				Databases.GetDatabase<VictoryCondition>(false).Add(GameVictoryTests.CreateTurnCondition("VictoryTestsTurn", 2));
				ResearchTests.EndTurn();
				EventVictoryConditionAlert alert = alerts.Single((EventVictoryConditionAlert match) => match.Empire == playerController.Empire);
				Assert.Equal(new[] { 1f }, alert.VictoryConditionStatus.Variables);
				Assert.Null(session.GetLobbyData<string>(VictoryCondition.ReadOnlyVictory, null));

				GameVictoryTests.EndTurnUntilTheGameEnds(session);
				Assert.Contains("VictoryTestsTurn,0", session.GetLobbyData<string>(VictoryCondition.ReadOnlyVictory, null).Split('&'));
				Assert.Equal(VictoryCondition.ReadOnlyVictory, EmpireInfo.Read(session, playerController.Empire.Index).VictoryConditions.Single().Category);
			}
			finally
			{
				Databases.RollbackTo(revision);
				Services.GetService<IEventService>().EventRaise -= eventRaise;
			}
		}

		/// <summary>
		/// The user's last rival is eliminated (as a quest eliminates an empire: the server posts
		/// the order): at the turn's end the game ends with the user's victory, its client reaches
		/// the end of the game, whose panel (its Scores button) shows the score screen: the user's
		/// victory and each major empire's score over the turns; the game then goes on.
		/// </summary>
		[Fact]
		public void AGameWhoseLastRivalIsEliminatedEndsWithTheRemainingEmpiresVictory()
		{
			global::PlayerController playerController = ResearchTests.LaunchGame();
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			global::Session session = (global::Session)Services.GetService<ISessionService>().Session;
			MajorEmpire rival = game.Empires.OfType<MajorEmpire>().Single((MajorEmpire match) => match != playerController.Empire);
			ResearchTests.EndTurn();
			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post((global::PlayerController)rival.PlayerControllers.Server, new OrderEliminateEmpire(rival.Index)));
			Assert.True(rival.IsEliminated);

			GameVictoryTests.EndTurnUntilTheGameEnds(session);
			Assert.Equal("Elimination," + playerController.Empire.Index, session.GetLobbyData<string>(VictoryCondition.ReadOnlyVictory, null));
			GuiNotificationGameEnded notification = Services.GetService<IGuiNotificationService>().GuiNotifications.OfType<GuiNotificationGameEnded>().Single();
			Assert.Equal(game.Empires.OfType<MajorEmpire>().Select((MajorEmpire empire) => empire.Index), notification.EmpireInfo.Select((EmpireInfo empireInfo) => empireInfo.EmpireIndex));
			Assert.IsType<EliminationVictoryCondition>(notification.EmpireInfo[playerController.Empire.Index].VictoryConditions.Single());
			Assert.Empty(notification.EmpireInfo[rival.Index].VictoryConditions);

			IGuiService guiService = Services.GetService<IGuiService>();
			GameEndedModalPanel panel = guiService.GetGuiPanel<GameEndedModalPanel>();
			for (int frame = 0; frame < 60 && !(panel.IsVisible && panel.GuiNotificationGameEnded == notification); frame++)
			{
				PlayerLoop.RunFrame();
			}

			Assert.True(panel.IsVisible);
			typeof(GameEndedModalPanel).GetMethod("OnScoresCB", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(panel, new object[] { null });
			MenuScoreScreen scoreScreen = guiService.GetGuiPanel<MenuScoreScreen>();
			for (int frame = 0; frame < 60 && !scoreScreen.IsVisible; frame++)
			{
				PlayerLoop.RunFrame();
			}

			Assert.Same(notification.EmpireInfo, scoreScreen.EmpireInfos);
			ScoreGraphsPanel scoreGraphsPanel = (ScoreGraphsPanel)typeof(MenuScoreScreen).GetField("scoreGraphsPanel", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(scoreScreen);
			Assert.Equal(notification.EmpireInfo.Select((EmpireInfo empireInfo) => empireInfo.EmpireIndex), scoreGraphsPanel.Scores.Keys.OrderBy((int index) => index));
			foreach (EmpireInfo empireInfo in notification.EmpireInfo)
			{
				// The shipped score: ten for each city, one for each army.
				global::Empire empire = game.Empires[empireInfo.EmpireIndex];
				Assert.Equal((10 * empire.GetAgency<DepartmentOfTheInterior>().Cities.Count) + empire.GetAgency<DepartmentOfDefense>().Armies.Count, scoreGraphsPanel.Scores[empireInfo.EmpireIndex].Last());
			}

			Assert.Equal("%ScoreScreenVictoriousTitle", scoreScreen.MainOutcomeTitle.Text);
			IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
			for (int frame = 0; frame < 600 && !endTurnService.CanEndTurn(); frame++)
			{
				PlayerLoop.RunFrame();
			}

			Assert.True(endTurnService.CanEndTurn());
		}

		/// <summary>
		/// The game's end, on the client, sends the analytics' victory metrics of the user's empire
		/// (its planning department's statistics) without error.
		/// </summary>
		[Fact]
		public void TheGamesEndSendsTheVictoryMetricsWithoutError()
		{
			ResearchTests.LaunchGame();
			global::Session session = (global::Session)Services.GetService<ISessionService>().Session;
			List<string> errors = new List<string>();
			bool ended = false;
			UnityEngine.Application.LogCallback logged = (condition, stackTrace, type) => { if (condition.Contains("Google Analytics")) errors.Add(condition); };
			System.EventHandler<EventRaiseEventArgs> eventRaise = (sender, e) => ended = ended || e.RaisedEvent is EventGameEnded;
			UnityEngine.Application.logMessageReceived += logged;
			Services.GetService<IEventService>().EventRaise += eventRaise;
			int revision = Databases.CurrentRevision;
			Databases.Commit();
			try
			{
				Databases.GetDatabase<VictoryCondition>(false).Add(GameVictoryTests.CreateTurnCondition("VictoryTestsTurn", 1));
				GameVictoryTests.EndTurnUntilTheGameEnds(session);
				for (int frame = 0; frame < 60 && !ended; frame++)
				{
					PlayerLoop.RunFrame();
				}

				Assert.True(ended);
				Assert.Empty(errors);
			}
			finally
			{
				Databases.RollbackTo(revision);
				UnityEngine.Application.logMessageReceived -= logged;
				Services.GetService<IEventService>().EventRaise -= eventRaise;
			}
		}

		/// <summary>
		/// Ends the turn as the player does and runs frames until the game's client has reached the
		/// end of the game.
		/// </summary>
		internal static void EndTurnUntilTheGameEnds(global::Session session)
		{
			IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
			GameClient gameClient = (GameClient)session.GameClient;
			// The client checks the end of the game at each turn: the game ends once a victory is recorded.
			for (int frame = 0; frame < 1200 && !(gameClient.CurrentState is GameClientState_DealWithGameEndingConditions && !string.IsNullOrEmpty(session.GetLobbyData<string>(VictoryCondition.ReadOnlyVictory, null))); frame++)
			{
				PlayerLoop.RunFrame();
				endTurnService.TryToEndTurn();
			}

			Assert.IsType<GameClientState_DealWithGameEndingConditions>(gameClient.CurrentState);
		}

		/// <summary>
		/// A condition of the expression kind, of the Victory category, met at the turn given and
		/// alerting the turn before (progression: the turn).
		/// </summary>
		internal static InterpreterBasedVictoryCondition CreateTurnCondition(string name, int turn)
		{
			InterpreterBasedVictoryCondition condition = new InterpreterBasedVictoryCondition();
			condition.XmlSerializableName = name;
			condition.XmlSerializableCategory = VictoryCondition.ReadOnlyVictory;
			condition.XmlSerializableInterperterExpression = string.Format("$(Turns) >= {0}", turn);
			condition.Alerts = new VictoryCondition.Alert[] { new VictoryCondition.Alert { XmlSerializableInterperterExpression = string.Format("$(Turns) >= {0}", turn - 1) } };
			condition.Progression = new VictoryCondition.Progress { Vars = new VictoryCondition.Progress.Variable[] { new VictoryCondition.Progress.Variable { Name = "Turns", XmlSerializableInterperterExpression = "$(Turn)" } } };
			return condition;
		}
	}
}
