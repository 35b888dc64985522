using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// The in-game screens that the GUI service creates without their prefabs, in a game launched as the program
	/// launches one: each shown by type as its button shows it, the user acting through their handlers.
	/// </summary>
	[Collection("Framework")]
	public class GameScreenTests : IDisposable
	{
		/// <summary>
		/// The player goes back to the main menu, which closes the game's session.
		/// </summary>
		public void Dispose()
		{
			GameWorldOrderTests.QuitToTheMainMenu();
		}

		/// <summary>
		/// Once the user's army has parleyed with the village (its quest begun and done), the quest screen opens
		/// on the user's quest journal; its filter of completed quests lists the village's quest.
		/// </summary>
		[Fact]
		public void TheQuestScreenOpensOnTheUsersJournalAndListsTheVillagesQuest()
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			global::Empire empire = (global::Empire)playerController.Empire;
			Army army = empire.GetAgency<DepartmentOfDefense>().Armies[0];
			PointOfInterest village = QuestOrderTests.BringNextToAVillage(army);
			QuestJournal questJournal = empire.GetAgency<DepartmentOfInternalAffairs>().QuestJournal;
			Ticket ticket;
			Databases.GetDatabase<ArmyAction>(false).GetValue("ArmyActionParley").Execute(army, playerController, out ticket, null, village);
			GameWorldOrderTests.RunFramesUntil(() => questJournal.Read(QuestState.Completed).Any());

			GameQuestScreen screen = GameScreenTests.Show<GameQuestScreen>();
			Assert.Same(questJournal, screen.QuestJournal);
			AgeControlToggle completed = screen.FilterTable.GetChildren()[2].GetComponent<AgeControlToggle>();
			completed.MouseDown(new AgeMouseEventData { MouseButtonIndex = 0 });
			GameWorldOrderTests.RunFramesUntil(() => screen.QuestTable.GetChildren().Any((AgeTransform child) => child.Visible));
			QuestItem item = Assert.Single(screen.QuestTable.GetChildren().Where((AgeTransform child) => child.Visible)).GetComponent<QuestItem>();
			Assert.Equal("QuestVillageParley", (string)item.Quest.QuestDefinition.Name);
			Assert.Equal(village.GUID, item.Quest.QuestGiverGUID);
			Assert.Same(item.Quest, screen.CurrentQuest);
		}

		/// <summary>
		/// The altar screen shows the prayer's cost in orbs and the leader of the season's bids for immunity to
		/// the winter (none yet); the user's bid, clicked, posts its order: the empire pays its orbs, leads the
		/// bids, and the screen shows it.
		/// </summary>
		[Fact]
		public void TheAltarScreenShowsTheOrbsAndTheBidsAndABidClickedPostsItsOrder()
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			global::Empire empire = (global::Empire)playerController.Empire;
			ISeasonService seasonService = ((global::Game)Services.GetService<IGameService>().Game).Services.GetService<ISeasonService>();
			ResearchTests.Post(playerController, new OrderTransferResources(empire.Index, DepartmentOfTheTreasury.Resources.Orb, 8f), () => empire.GetPropertyValue("OrbStock") == 8f);
			int cost = Mathf.CeilToInt(seasonService.ComputePrayerOrbCost(empire));
			Assert.True(cost > 0);

			GameAltarOfAurigaScreen screen = GameScreenTests.Show<GameAltarOfAurigaScreen>();
			GameWorldOrderTests.RunFramesUntil(() => !string.IsNullOrEmpty(screen.PrayerCostLabel.Text));
			Assert.Equal(AgeLocalizer.Instance.LocalizeString("%AltarOfAurigaPrayerCostFormat").Replace("$Value", cost.ToString()), screen.PrayerCostLabel.Text);
			Assert.Contains(cost.ToString(), screen.PrayerCostLabel.Text);
			Assert.Equal(AgeLocalizer.Instance.LocalizeString("%AltarOfAurigaImmunityWinnerNone"), screen.ReadOnlyImmunityLeaderLabel.Text);

			screen.gameObject.SendMessage("OnPrayImmunityCB", null, SendMessageOptions.RequireReceiver);
			GameWorldOrderTests.RunFramesUntil(() => seasonService.GetImmunityBid(empire.Index) == cost);
			Assert.Equal(8f - cost, empire.GetPropertyValue("OrbStock"));
			GameWorldOrderTests.RunFramesUntil(() => screen.ReadOnlyImmunityLeaderLabel.Text.Contains(empire.LocalizedName));
		}

		/// <summary>
		/// The empire screen shows the user's empire: its faction and its money.
		/// </summary>
		[Fact]
		public void TheEmpireScreenShowsTheUsersEmpire()
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			global::Empire empire = (global::Empire)playerController.Empire;
			ResearchTests.Post(playerController, new OrderTransferResources(empire.Index, "EmpireMoney", 50f), () => empire.GetPropertyValue("EmpireMoneyStock") == 50f);

			GameEmpireScreen screen = GameScreenTests.Show<GameEmpireScreen>();
			Assert.Same(empire, screen.Empire);
			Assert.Same(empire.Faction, screen.FactionGuiDescription.Faction);
			float net;
			empire.GetAgency<DepartmentOfTheTreasury>().TryGetNetResourceValue(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, out net, false);
			GameWorldOrderTests.RunFramesUntil(() => screen.BankAccountValue.Text == GuiFormater.FormatStockAndNet(50f, net, SimulationProperties.EmpireMoney, false));
		}

		/// <summary>
		/// In a game after one where it was shown (the panel outlives its game), once the AI has founded its
		/// city and the user's army stands next to it, the infiltration summary, shown, lists that city.
		/// </summary>
		[Fact]
		public void TheInfiltrationSummaryListsTheAIsCityInSight()
		{
			Func<InfiltrationActionsSummaryModalPanel> show = delegate
			{
				global::IGuiService guiService = Services.GetService<global::IGuiService>();
				guiService.Show(typeof(InfiltrationActionsSummaryModalPanel));
				InfiltrationActionsSummaryModalPanel shown = guiService.GetGuiPanel<InfiltrationActionsSummaryModalPanel>();
				GameWorldOrderTests.RunFramesUntil(() => shown.IsVisible && !shown.IsShowing);
				return shown;
			};
			GameWorldOrderTests.LaunchGameToTheFirstTurn();
			show().Hide(true);
			GameWorldOrderTests.QuitToTheMainMenu();

			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			global::Empire empire = (global::Empire)playerController.Empire;
			DepartmentOfTheInterior departmentOfTheInterior = ResearchTests.OtherEmpire(empire).GetAgency<DepartmentOfTheInterior>();
			ResearchTests.EndTurn();
			GameWorldOrderTests.RunFramesUntil(() => departmentOfTheInterior.Cities.Count > 0);
			City city = departmentOfTheInterior.Cities[0];
			empire.GetAgency<DepartmentOfDefense>().Armies[0].SetWorldPositionAndTeleport(new WorldPosition((short)(city.WorldPosition.Row + 1), city.WorldPosition.Column));
			IVisibilityService visibilityService = ((global::Game)Services.GetService<IGameService>().Game).Services.GetService<IVisibilityService>();
			GameWorldOrderTests.RunFramesUntil(() => visibilityService.IsWorldPositionVisibleFor(city.WorldPosition, empire));

			InfiltrationActionsSummaryModalPanel panel = show();
			Assert.Equal(new[] { city }, panel.FilteredCities);
			panel.Hide(true);
		}

		/// <summary>
		/// The program starts without an error to its main menu; in a game launched from there, each screen (the
		/// score screen with the empires' infos that a game's end gives it) is shown and hidden without an error.
		/// </summary>
		[Fact]
		public void TheStartAndEachScreenShownAndHiddenInAGameLogNoError()
		{
			List<string> errors = new List<string>();
			UnityEngine.Application.LogCallback logged = delegate(string condition, string stackTrace, LogType type)
			{
				if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert || condition.Contains("left unloaded"))
				{
					errors.Add(condition);
				}
			};

			// A start of its own, as in a new process (see StartTests).
			GameManagerTests.Stop();
			typeof(Cyrotor.Unity.Framework.Bootloader).GetProperty("HasIgnitedManagers").GetSetMethod(true).Invoke(null, new object[] { false });
			Databases.GetDatabase<Cyrotor.Unity.Runtime.RuntimeModule>(true).Clear();
			UnityEngine.Application.logMessageReceived += logged;
			try
			{
				GameManagerTests.Start();
				Assert.Empty(errors);
			}
			finally
			{
				UnityEngine.Application.logMessageReceived -= logged;
			}

			// The score screen reads the statistics of the turns played, as at a game's end: a turn is played.
			GameWorldOrderTests.LaunchGameToTheFirstTurn();
			ResearchTests.EndTurn();
			global::Session session = (global::Session)Services.GetService<ISessionService>().Session;
			EmpireInfo[] empireInfos = Enumerable.Range(0, session.GetLobbyData<int>((StaticString)"NumberOfMajorFactions", 0)).Select((int index) => EmpireInfo.Read(session, index)).ToArray();
			global::IGuiService guiService = Services.GetService<global::IGuiService>();
			foreach (Type type in typeof(GuiScreen).Assembly.GetTypes().Where((Type type) => !type.IsAbstract && type.IsSubclassOf(typeof(GuiScreen))).OrderBy((Type type) => type.Name))
			{
				UnityEngine.Application.logMessageReceived += logged;
				try
				{
					guiService.Show(type, (type == typeof(MenuScoreScreen)) ? new object[] { empireInfos } : new object[0]);
					GameScreenTests.RunFrames(30);
					Cyrotor.Unity.Gui.GuiPanel[] panels;
					Assert.True(((Cyrotor.Unity.Gui.IGuiService)guiService).TryGetGuiPanelByType(type, out panels));
					panels[0].Hide(true);
					GameScreenTests.RunFrames(10);
					Assert.True(errors.Count == 0, type.Name + ": " + string.Join(" | ", errors));
				}
				finally
				{
					UnityEngine.Application.logMessageReceived -= logged;
				}
			}
		}

		/// <summary>
		/// Shows the screen as its button does, and runs frames until it is shown.
		/// </summary>
		private static T Show<T>() where T : GuiScreen
		{
			global::IGuiService guiService = Services.GetService<global::IGuiService>();
			guiService.Show(typeof(T));
			T screen = guiService.GetGuiPanel<T>();
			GameWorldOrderTests.RunFramesUntil(() => screen.IsVisible && !screen.IsShowing);
			return screen;
		}

		private static void RunFrames(int count)
		{
			for (int frame = 0; frame < count; frame++)
			{
				PlayerLoop.RunFrame();
			}
		}
	}
}
