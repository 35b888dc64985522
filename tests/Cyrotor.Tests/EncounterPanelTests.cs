using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// Battles that the user takes part in, in a game launched as the program launches one, played
	/// through the encounter's panels, their handlers called as their clicks call them.
	/// </summary>
	[Collection("Framework")]
	public class EncounterPanelTests : IDisposable
	{
		/// <summary>
		/// The user's army of three settlers attacks the AI's army of one: the encounter's setup
		/// notification opens (the attacker gets no retreat); the user picks the automatic
		/// participation and fights: the encounter begins simulated and the battle is fought to its
		/// end without the user; the ended encounter's notification opens with the victory and the
		/// experience gained; the AI's army has left the game, the user's keeps the units and the
		/// health the battle left it.
		/// </summary>
		[Fact]
		public void FightWithTheAutomaticParticipationFightsTheBattleToItsEndWhichIsNotified()
		{
			global::Game game;
			Army attacker;
			NotificationPanelEncounterSetup setup = EncounterPanelTests.AttackTheAIsArmy(out game, out attacker, 2);
			Encounter encounter = setup.Encounter;

			Assert.False(setup.RetreatButton.AgeTransform.Visible);
			setup.gameObject.SendMessage("OnToggleAutoCB", setup.AutoToggle.gameObject, SendMessageOptions.RequireReceiver);
			setup.gameObject.SendMessage("OnFightCB", setup.ReadyToFightButton.gameObject, SendMessageOptions.RequireReceiver);
			NotificationPanelEncounterEnded ended = EncounterPanelTests.EndedNotification(encounter);

			Assert.True(encounter.OrderBeginEncounter.Simulated);
			Assert.Equal(EncounterResult.Victory, encounter.GetEncounterResultForEmpire(game.Empires[0]));
			Assert.Equal(AgeLocalizer.Instance.LocalizeString("%BattleReportVictoryDescription"), ended.Title.Text);
			Assert.True(ended.XpGainGroup.Visible);
			Assert.Equal(GuiFormater.FormatGui(encounter.Contenders[0].Gains.ExperiencePerUnit, false, false, false, 1), ended.XpGainLabel.Text);
			Assert.Empty(game.Empires[1].GetAgency<DepartmentOfDefense>().Armies);
			Assert.InRange(attacker.StandardUnits.Count, 1, 3);
			Assert.True(attacker.StandardUnits.Any((Unit unit) => unit.GetPropertyValue(SimulationProperties.Health) < unit.GetPropertyValue(SimulationProperties.MaximumHealth)) || attacker.StandardUnits.Count < 3);
			Assert.All(attacker.StandardUnits, (Unit unit) => Assert.True(unit.GetPropertyValue(SimulationProperties.UnitExperience) > 0f));
			Assert.False(attacker.IsInEncounter);
		}

		/// <summary>
		/// The user's settlers attack the AI's, one against one, and fight with the manual
		/// participation: the battle panel opens at the deployment, on the encounter's world entity,
		/// and its deployment panel's launch starts the battle; the world encounter reports the
		/// deployment done and each round played, the AI's encounter layer its own contender's
		/// readiness in each round, and the user gives each targeting phase's readiness through the
		/// targeting panel: the battle goes on over several rounds until its end, which is notified.
		/// </summary>
		[Fact]
		public void FightWithTheManualParticipationIsPlayedThroughTheBattlePanel()
		{
			global::Game game;
			Army attacker;
			NotificationPanelEncounterSetup setup = EncounterPanelTests.AttackTheAIsArmy(out game, out attacker, 0);
			Encounter encounter = setup.Encounter;
			List<RoundReport> rounds = new List<RoundReport>();
			encounter.RoundUpdate += (object sender, RoundUpdateEventArgs e) => rounds.Add(e.RoundReport);
			global::IGuiService guiService = Services.GetService<global::IGuiService>();
			MetaPanelBattle battle = guiService.GetGuiPanel<MetaPanelBattle>();
			BattleDeploymentPanel deployment = guiService.GetGuiPanel<BattleDeploymentPanel>();
			BattleTargetingPanel targeting = guiService.GetGuiPanel<BattleTargetingPanel>();
			int targetingPhases = 0;

			setup.gameObject.SendMessage("OnToggleManualCB", setup.ManualToggle.gameObject, SendMessageOptions.RequireReceiver);
			setup.gameObject.SendMessage("OnFightCB", setup.ReadyToFightButton.gameObject, SendMessageOptions.RequireReceiver);
			GameWorldOrderTests.RunFramesUntil(() => battle.IsVisible && deployment.IsVisible && deployment.LaunchButton.AgeTransform.Enable);
			Assert.Same(encounter, battle.Encounter);
			Assert.Equal(EncounterState.Deployment, encounter.EncounterState);
			deployment.gameObject.SendMessage("OnLaunchCB", deployment.LaunchButton.gameObject, SendMessageOptions.RequireReceiver);
			while (encounter.EncounterState != EncounterState.BattleHasEnded && targetingPhases <= 10)
			{
				EncounterTests.RunFramesUntil(() => encounter.EncounterState == EncounterState.BattleHasEnded || (targeting.IsVisible && targeting.ReadyButton.AgeTransform.Enable), 30.0);
				if (encounter.EncounterState != EncounterState.BattleHasEnded)
				{
					targeting.gameObject.SendMessage("OnReadyCB", targeting.ReadyButton.gameObject, SendMessageOptions.RequireReceiver);
					targetingPhases++;
					EncounterTests.RunFramesUntil(() => !encounter.IsPlayerInPhase(ContenderState.TargetingPhaseInProgress), 30.0);
				}
			}

			EncounterPanelTests.EndedNotification(encounter);
			Assert.False(encounter.OrderBeginEncounter.Simulated);
			Assert.InRange(targetingPhases, 1, 10);
			Assert.True(rounds.Count((RoundReport report) => report.RoundIndex >= 0) > 1);
			Assert.Equal(EncounterResult.Victory, encounter.GetEncounterResultForEmpire(game.Empires[0]));
			Assert.Empty(game.Empires[1].GetAgency<DepartmentOfDefense>().Armies);
			GameWorldOrderTests.RunFramesUntil(() => !battle.IsVisible);
		}

		/// <summary>
		/// The AI's army attacks the user's, next to it: in the encounter's setup notification, the
		/// user's army, which defends with its action point left, may retreat; the retreat ends the
		/// encounter without a round: the ended encounter's notification tells that the user
		/// retreated, and both armies keep their unit and its health.
		/// </summary>
		[Fact]
		public void RetreatEndsTheEncounterWithoutABattle()
		{
			GameWorldOrderTests.LaunchGameToTheFirstTurn();
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			Army army = game.Empires[0].GetAgency<DepartmentOfDefense>().Armies[0];
			Army attacker = game.Empires[1].GetAgency<DepartmentOfDefense>().Armies[0];
			EncounterTests.MoveNextTo(game, army, attacker);
			Ticket ticket;
			new ArmyAction_Attack().Execute(attacker, game.Empires[1].PlayerControllers.AI, out ticket, null, army);
			NotificationPanelEncounterSetup setup = EncounterPanelTests.SetupNotification();
			Encounter encounter = setup.Encounter;
			List<RoundReport> rounds = new List<RoundReport>();
			encounter.RoundUpdate += (object sender, RoundUpdateEventArgs e) => rounds.Add(e.RoundReport);

			Assert.True(setup.RetreatButton.AgeTransform.Visible && setup.RetreatButton.AgeTransform.Enable);
			setup.gameObject.SendMessage("OnRetreatCB", setup.RetreatButton.gameObject, SendMessageOptions.RequireReceiver);
			NotificationPanelEncounterEnded ended = EncounterPanelTests.EndedNotification(encounter);

			Assert.DoesNotContain(rounds, (RoundReport report) => report.RoundIndex >= 0);
			Assert.Equal(EncounterResult.Draw, encounter.GetEncounterResultForEmpire(game.Empires[0]));
			Assert.Equal(AgeLocalizer.Instance.LocalizeString("%BattleReportYouRetreatedDescription"), ended.Title.Text);
			Assert.Equal(10f, Assert.Single(army.StandardUnits).GetPropertyValue(SimulationProperties.Health));
			Assert.Equal(10f, Assert.Single(attacker.StandardUnits).GetPropertyValue(SimulationProperties.Health));
			Assert.False(army.IsInEncounter);
		}

		public void Dispose()
		{
			GameWorldOrderTests.QuitToTheMainMenu();
		}

		/// <summary>
		/// In a game launched to its first turn, the user's army of settlers, given the settlers more, attacks the AI's
		/// army of one, next to it, as the army's attack action does it: the setup notification of the encounter, once
		/// shown.
		/// </summary>
		private static NotificationPanelEncounterSetup AttackTheAIsArmy(out global::Game game, out Army attacker, int reinforcements)
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			game = (global::Game)Services.GetService<IGameService>().Game;
			attacker = game.Empires[0].GetAgency<DepartmentOfDefense>().Armies[0];
			Army defender = game.Empires[1].GetAgency<DepartmentOfDefense>().Armies[0];
			EncounterTests.Reinforce(game, attacker, reinforcements);
			EncounterTests.MoveNextTo(game, attacker, defender);
			Ticket ticket;
			new ArmyAction_Attack().Execute(attacker, playerController, out ticket, null, defender);
			return EncounterPanelTests.SetupNotification();
		}

		/// <summary>
		/// The setup notification of the encounter that begins, once shown.
		/// </summary>
		private static NotificationPanelEncounterSetup SetupNotification()
		{
			NotificationPanelEncounterSetup setup = Services.GetService<global::IGuiService>().GetGuiPanel<NotificationPanelEncounterSetup>();
			GameWorldOrderTests.RunFramesUntil(() => setup.IsVisible && !setup.IsShowing && setup.Encounter != null);
			return setup;
		}

		/// <summary>
		/// The ended encounter's notification, once the battle has ended and it shows.
		/// </summary>
		private static NotificationPanelEncounterEnded EndedNotification(Encounter encounter)
		{
			NotificationPanelEncounterEnded ended = Services.GetService<global::IGuiService>().GetGuiPanel<NotificationPanelEncounterEnded>();
			EncounterTests.RunFramesUntil(() => ended.IsVisible && !ended.IsShowing && ended.Encounter == encounter, 30.0);
			return ended;
		}
	}
}
