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
	/// Battles in a new game launched as the program launches it: an encounter fought from its start
	/// to its end, its contenders played as their players play them.
	/// </summary>
	[Collection("Framework")]
	public class EncounterTests
	{
		/// <summary>
		/// The user's army of three settlers attacks the AI's army of one, next to it: the contenders
		/// join, deploy, get ready and fight the rounds of the battle's simulation until the AI's side
		/// is beaten; its unit is killed and its army leaves the game, the user's army keeps the
		/// health the rounds left it, its survivors gain the experience of the kill, the user wins.
		/// </summary>
		[Fact]
		public void AnArmyAttackingAWeakerArmyFightsTheBattleToItsEnd()
		{
			global::Game game = EncounterTests.LaunchGame();
			Army attacker = EncounterTests.Army(game, 0);
			Army defender = EncounterTests.Army(game, 1);
			EncounterTests.Reinforce(game, attacker, 2);
			EncounterTests.MoveNextTo(game, attacker, defender);
			using (Players players = new Players(game))
			{
				Ticket ticket;
				new ArmyAction_Attack().Execute(attacker, game.Empires[0].PlayerControllers.Client, out ticket, null, defender);
				EncounterTests.RunFramesUntil(() => players.Encounter != null && players.Encounter.EncounterState == EncounterState.BattleHasEnded, 30.0);

				Assert.NotEmpty(players.RoundReports);
				Assert.Equal(EncounterResult.Victory, players.Encounter.GetEncounterResultForEmpire(game.Empires[0]));
				Assert.Empty(game.Empires[1].GetAgency<DepartmentOfDefense>().Armies);
				Assert.InRange(attacker.StandardUnits.Count, 1, 3);
				Assert.True(attacker.StandardUnits.Any((Unit unit) => unit.GetPropertyValue(SimulationProperties.Health) < unit.GetPropertyValue(SimulationProperties.MaximumHealth)) || attacker.StandardUnits.Count < 3);
				Assert.All(attacker.StandardUnits, (Unit unit) => Assert.True(unit.GetPropertyValue(SimulationProperties.UnitExperience) > 0f));
				Assert.False(attacker.IsInEncounter);
			}
		}

		/// <summary>
		/// During the battle's first targeting phase, the user gives the unit at the front of its army
		/// the other enemy unit than the one the simulation proposed for it: the first round plays
		/// the unit against the target the user chose.
		/// </summary>
		[Fact]
		public void AUnitGivenATargetDuringTheBattleGoesForItInTheRound()
		{
			global::Game game = EncounterTests.LaunchGame();
			Army attacker = EncounterTests.Army(game, 0);
			Army defender = EncounterTests.Army(game, 1);
			EncounterTests.Reinforce(game, attacker, 1);
			EncounterTests.Reinforce(game, defender, 1);
			EncounterTests.MoveNextTo(game, attacker, defender);
			using (Players players = new Players(game))
			{
				GameEntityGUID unit = GameEntityGUID.Zero;
				GameEntityGUID proposed = GameEntityGUID.Zero;
				GameEntityGUID chosen = GameEntityGUID.Zero;
				players.TargetingPhase = delegate(Contender contender)
				{
					if (contender.Empire.Index != 0 || unit.IsValid)
					{
						return;
					}

					unit = contender.Deployment.UnitDeployment[0].UnitGUID;
					proposed = EncounterTests.TargetOf(players.TargetingReport, unit);
					chosen = defender.StandardUnits.First((Unit enemy) => enemy.GUID != proposed).GUID;
					players.PlayerControllerOf(contender).PostOrder(new OrderChangeUnitTargeting(players.Encounter.GUID, contender.GUID, unit, chosen, WorldPosition.Invalid));
				};
				Ticket ticket;
				new ArmyAction_Attack().Execute(attacker, game.Empires[0].PlayerControllers.Client, out ticket, null, defender);
				EncounterTests.RunFramesUntil(() => players.RoundReports.Count > 0, 10.0);

				Assert.True(proposed.IsValid);
				Assert.NotEqual(proposed, chosen);
				Assert.Equal(chosen, EncounterTests.TargetOf(players.RoundReports[0], unit));
				Assert.Equal(chosen, players.Encounter.Contenders[0].GetTargetingInstructionByUnit(unit).TargetUnitGUID);
			}
		}

		/// <summary>
		/// The AI's settlers found a city, which three units of theirs defend; the user's army of one
		/// attacks the city: the city fights with its units (its militia beside them), the battle
		/// kills the attacker and the city is held: it stays the AI's, with the units the battle left
		/// it, free of the encounter.
		/// </summary>
		[Fact]
		public void AnArmyAttackingACityLeavesItToTheEmpireTheBattleDecides()
		{
			global::Game game = EncounterTests.LaunchGame();
			Army attacker = EncounterTests.Army(game, 0);
			Army settlers = EncounterTests.Army(game, 1);
			EncounterTests.MoveNextTo(game, attacker, settlers);
			Ticket ticket;
			Databases.GetDatabase<ArmyAction>(false).GetValue("ArmyActionColonization").Execute(settlers, game.Empires[1].PlayerControllers.AI, out ticket, null);
			EncounterTests.RunFramesUntil(() => game.Empires[1].GetAgency<DepartmentOfTheInterior>().Cities.Count == 1, 10.0);
			City city = game.Empires[1].GetAgency<DepartmentOfTheInterior>().Cities[0];
			for (int index = 0; index < 3; index++)
			{
				game.Empires[1].PlayerControllers.AI.PostOrder(new OrderSpawnUnit(1, 0, false, attacker.StandardUnits[0].UnitDesign.Name, city.GUID, true));
			}

			EncounterTests.RunFramesUntil(() => city.StandardUnits.Count == 3, 10.0);
			using (Players players = new Players(game))
			{
				new ArmyAction_Attack().Execute(attacker, game.Empires[0].PlayerControllers.Client, out ticket, null, city);
				EncounterTests.RunFramesUntil(() => players.Encounter != null && players.Encounter.EncounterState == EncounterState.BattleHasEnded, 30.0);

				Assert.IsType<Contender_City>(players.Encounter.Contenders[1]);
				Assert.NotEmpty(players.RoundReports);
				Assert.Equal(EncounterResult.Defeat, players.Encounter.GetEncounterResultForEmpire(game.Empires[0]));
				Assert.Empty(game.Empires[0].GetAgency<DepartmentOfDefense>().Armies);
				Assert.Same(city, Assert.Single(game.Empires[1].GetAgency<DepartmentOfTheInterior>().Cities));
				Assert.Empty(game.Empires[0].GetAgency<DepartmentOfTheInterior>().Cities);
				Assert.InRange(city.StandardUnits.Count, 1, 3);
				Assert.False(city.IsInEncounter);
			}
		}

		/// <summary>
		/// The AI's settlers found a city, which one unit of theirs defends; the user's army of three
		/// attacks it: the battle kills the defender and its militia, and at the assault's end the
		/// server hands the city, free of the encounter, to the user's empire through the city owner
		/// swap.
		/// </summary>
		[Fact]
		public void AnArmyAttackingACityTakesItWhenTheBattleLeavesItUndefended()
		{
			global::Game game = EncounterTests.LaunchGame();
			Army attacker = EncounterTests.Army(game, 0);
			Army settlers = EncounterTests.Army(game, 1);
			EncounterTests.Reinforce(game, attacker, 2);
			EncounterTests.MoveNextTo(game, attacker, settlers);
			Ticket ticket;
			Databases.GetDatabase<ArmyAction>(false).GetValue("ArmyActionColonization").Execute(settlers, game.Empires[1].PlayerControllers.AI, out ticket, null);
			EncounterTests.RunFramesUntil(() => game.Empires[1].GetAgency<DepartmentOfTheInterior>().Cities.Count == 1, 10.0);
			City city = game.Empires[1].GetAgency<DepartmentOfTheInterior>().Cities[0];
			WorldPosition position = city.WorldPosition;
			game.Empires[1].PlayerControllers.AI.PostOrder(new OrderSpawnUnit(1, 0, false, attacker.StandardUnits[0].UnitDesign.Name, city.GUID, true));
			EncounterTests.RunFramesUntil(() => city.StandardUnits.Count == 1, 10.0);
			using (Players players = new Players(game))
			{
				new ArmyAction_Attack().Execute(attacker, game.Empires[0].PlayerControllers.Client, out ticket, null, city);
				EncounterTests.RunFramesUntil(() => players.Encounter != null && players.Encounter.EncounterState == EncounterState.BattleHasEnded, 30.0);
				EncounterTests.RunFramesUntil(() => city.Empire == game.Empires[0], 10.0);

				Assert.Equal(EncounterResult.Victory, players.Encounter.GetEncounterResultForEmpire(game.Empires[0]));
				Assert.Same(city, Assert.Single(game.Empires[0].GetAgency<DepartmentOfTheInterior>().Cities));
				Assert.Empty(game.Empires[1].GetAgency<DepartmentOfTheInterior>().Cities);
				Assert.Equal(position, city.WorldPosition);
				Assert.False(city.IsInEncounter);
			}
		}

		/// <summary>
		/// Each side deploys behind its own tile, facing the other: its units stand on the front row,
		/// its own tile first, its reinforcement point at the back; the battle's zone holds both
		/// sides. The user's area, as the client reads it from the server, keeps its bounds (two rows
		/// to each side of its tile, one column behind it). While it deploys, the user moves a unit to
		/// a free tile of its area and swaps two units, as the deployment cursor posts them; a move
		/// onto another unit or out of the area is refused.
		/// </summary>
		[Fact]
		public void EachSideDeploysBehindItsFrontFacingTheOtherAndMovesItsUnitsWithinItsArea()
		{
			global::Game game = EncounterTests.LaunchGame();
			Army attacker = EncounterTests.Army(game, 0);
			Army defender = EncounterTests.Army(game, 1);
			EncounterTests.Reinforce(game, attacker, 2);
			EncounterTests.MoveNextTo(game, attacker, defender);
			IWorldPositionningService worldPositionningService = game.Services.GetService<IWorldPositionningService>();
			using (Players players = new Players(game))
			{
				players.HoldsDeployment = true;
				Ticket ticket;
				new ArmyAction_Attack().Execute(attacker, game.Empires[0].PlayerControllers.Client, out ticket, null, defender);
				EncounterTests.RunFramesUntil(() => players.Encounter != null && players.Encounter.EncounterState == EncounterState.Deployment && players.Encounter.Contenders[1].ContenderState == ContenderState.ReadyForBattle, 10.0);
				Contender user = players.Encounter.Contenders[0];
				Contender enemy = players.Encounter.Contenders[1];

				Assert.Equal(worldPositionningService.GetOrientation(attacker.WorldPosition, defender.WorldPosition), user.Deployment.DeploymentArea.Forward);
				Assert.Equal(worldPositionningService.GetOrientation(defender.WorldPosition, attacker.WorldPosition), enemy.Deployment.DeploymentArea.Forward);
				Assert.Equal(new GameEntityGUID[] { attacker.StandardUnits[0].GUID, attacker.StandardUnits[1].GUID, attacker.StandardUnits[2].GUID }, user.Deployment.UnitDeployment.Select((UnitDeployment unitDeployment) => unitDeployment.UnitGUID));
				DeploymentArea area = user.Deployment.DeploymentArea;
				Assert.Equal(attacker.WorldPosition, area.Center);
				Assert.Equal(new int[] { -2, 2, -1, 0 }, new int[] { area.MinRow, area.MaxRow, area.MinColumn, area.MaxColumn });
				Assert.Equal(new WorldPosition[] { area.Center, area.RelativePositionToWorldPosition(new WorldPosition(1, 0)), area.RelativePositionToWorldPosition(new WorldPosition(-1, 0)) }, user.Deployment.UnitDeployment.Select((UnitDeployment unitDeployment) => unitDeployment.WorldPosition));
				WorldPosition reinforcementPoint = Assert.Single(user.Deployment.ReinforcementPoints);
				Assert.Equal(area.RelativePositionToWorldPosition(new WorldPosition(-2, -1)), reinforcementPoint);
				Assert.All(user.Deployment.DeploymentArea.GetWorldPositions().Concat(enemy.Deployment.DeploymentArea.GetWorldPositions()), (WorldPosition worldPosition) => Assert.True(players.Encounter.BattleZone.Contains(worldPosition)));

				global::PlayerController playerController = game.Empires[0].PlayerControllers.Client;
				GameEntityGUID[] units = user.Deployment.UnitDeployment.Select((UnitDeployment unitDeployment) => unitDeployment.UnitGUID).ToArray();
				WorldPosition second = user.Deployment.UnitDeployment[1].WorldPosition;
				WorldPosition third = user.Deployment.UnitDeployment[2].WorldPosition;
				Cyrotor.Unity.Game.Orders.Order[] orders = new Cyrotor.Unity.Game.Orders.Order[]
				{
					new OrderChangeUnitDeployment(players.Encounter.GUID, user.GUID, units[0], reinforcementPoint),
					new OrderChangeUnitDeployment(players.Encounter.GUID, user.GUID, units[1], third),
					new OrderChangeUnitDeployment(players.Encounter.GUID, user.GUID, units[1], defender.WorldPosition),
					new OrderSwapUnitDeployment(players.Encounter.GUID, user.GUID, units[1], units[2])
				};
				PostOrderResponse[] responses = new PostOrderResponse[orders.Length];
				for (int index = 0; index < orders.Length; index++)
				{
					int answer = index;
					responses[answer] = PostOrderResponse.None;
					playerController.PostOrder(orders[index], out ticket, (object sender, TicketRaisedEventArgs e) => responses[answer] = e.Result);
				}

				EncounterTests.RunFramesUntil(() => !responses.Contains(PostOrderResponse.None), 10.0);

				Assert.Equal(new PostOrderResponse[] { PostOrderResponse.Processed, PostOrderResponse.PreprocessHasFailed, PostOrderResponse.PreprocessHasFailed, PostOrderResponse.Processed }, responses);
				Assert.Equal(new WorldPosition[] { reinforcementPoint, third, second }, user.Deployment.UnitDeployment.Select((UnitDeployment unitDeployment) => unitDeployment.WorldPosition));
			}
		}

		/// <summary>
		/// Deployment areas of one tile (registry Gameplay/Battle/DeploymentAreaWidth and Depth at 0):
		/// each of the three units' armies deploys its first unit; the two others wait and come in,
		/// the second before the third, on the reinforcement point as it frees during the battle.
		/// </summary>
		[Fact]
		public void UnitsWithoutRoomInTheDeploymentComeInOnTheReinforcementPointInTheirGarrisonsOrder()
		{
			global::Game game = EncounterTests.LaunchGame();
			Army attacker = EncounterTests.Army(game, 0);
			Army defender = EncounterTests.Army(game, 1);
			EncounterTests.Reinforce(game, attacker, 2);
			EncounterTests.Reinforce(game, defender, 2);
			EncounterTests.MoveNextTo(game, attacker, defender);
			Cyrotor.Unity.Runtime.Runtime.Registry.SetValue("Gameplay/Battle/DeploymentAreaWidth", 0);
			Cyrotor.Unity.Runtime.Runtime.Registry.SetValue("Gameplay/Battle/DeploymentAreaDepth", 0);
			try
			{
				using (Players players = new Players(game))
				{
					Ticket ticket;
					new ArmyAction_Attack().Execute(attacker, game.Empires[0].PlayerControllers.Client, out ticket, null, defender);
					EncounterTests.RunFramesUntil(() => players.Encounter != null && players.Encounter.EncounterState == EncounterState.BattleHasEnded, 30.0);
					Contender user = players.Encounter.Contenders[0];
					GameEntityGUID[] units = user.EncounterUnits.Select((EncounterUnit encounterUnit) => encounterUnit.Unit.GUID).ToArray();
					int[] spawns = units.Select((GameEntityGUID unit) => players.Reports.FindIndex((RoundReport report) => EncounterTests.Spawns(report, unit))).ToArray();

					Assert.Equal(units[0], Assert.Single(user.Deployment.UnitDeployment).UnitGUID);
					Assert.Equal(attacker.WorldPosition, Assert.Single(user.Deployment.ReinforcementPoints));
					Assert.Equal(-1, spawns[0]);
					Assert.True(spawns[1] >= 0);
					Assert.True(spawns[2] < 0 || spawns[2] > spawns[1]);
				}
			}
			finally
			{
				Cyrotor.Unity.Runtime.Runtime.Registry.SetValue("Gameplay/Battle/DeploymentAreaWidth", 2);
				Cyrotor.Unity.Runtime.Runtime.Registry.SetValue("Gameplay/Battle/DeploymentAreaDepth", 1);
			}
		}

		/// <summary>
		/// The AI's army retreats when the encounter is set up, as the setup panel's retreat posts it:
		/// the battle ends without a round; both armies keep their units and their health, neither
		/// side wins.
		/// </summary>
		[Fact]
		public void ABattleEndsWithoutARoundWhenAContenderRetreats()
		{
			global::Game game = EncounterTests.LaunchGame();
			Army attacker = EncounterTests.Army(game, 0);
			Army defender = EncounterTests.Army(game, 1);
			EncounterTests.MoveNextTo(game, attacker, defender);
			// The AI's empire is played here as a user plays it: its encounter layer leaves its contender to the test.
			((GameServer)((global::Session)Services.GetService<Cyrotor.Unity.Session.ISessionService>().Session).GameServer).AIScheduler.ChangeMajorEmpireAIState((MajorEmpire)game.Empires[1], AIPlayer.PlayerState.EmpireControlledByHuman);
			using (Players players = new Players(game))
			{
				players.Retreats = true;
				Ticket ticket;
				new ArmyAction_Attack().Execute(attacker, game.Empires[0].PlayerControllers.Client, out ticket, null, defender);
				EncounterTests.RunFramesUntil(() => players.Encounter != null && players.Encounter.EncounterState == EncounterState.BattleHasEnded, 30.0);

				Assert.Empty(players.RoundReports.Where((RoundReport report) => report.RoundIndex >= 0));
				Assert.Equal(EncounterResult.Draw, players.Encounter.GetEncounterResultForEmpire(game.Empires[0]));
				Assert.Equal(10f, Assert.Single(attacker.StandardUnits).GetPropertyValue(SimulationProperties.Health));
				Assert.Equal(10f, Assert.Single(defender.StandardUnits).GetPropertyValue(SimulationProperties.Health));
			}
		}

		/// <summary>
		/// A snapshot of a unit its garrison has let go (as Garrison.RemoveUnit leaves it) names no
		/// garrison and no empire.
		/// </summary>
		[Fact]
		public void ASnapshotOfAUnitWithoutAGarrisonNamesNoEmpire()
		{
			global::Game game = EncounterTests.LaunchGame();
			Army attacker = EncounterTests.Army(game, 0);
			Army defender = EncounterTests.Army(game, 1);
			EncounterTests.MoveNextTo(game, attacker, defender);
			using (Players players = new Players(game))
			{
				Ticket ticket;
				new ArmyAction_Attack().Execute(attacker, game.Empires[0].PlayerControllers.Client, out ticket, null, defender);
				EncounterTests.RunFramesUntil(() => players.Encounter != null && players.Encounter.Contenders.Count == 2, 10.0);
				EncounterUnit encounterUnit = players.Encounter.Contenders[0].EncounterUnits[0];
				Garrison garrison = encounterUnit.Unit.Garrison;
				encounterUnit.Unit.Garrison = null;
				UnitSnapShot snapShot = encounterUnit.CreateUnitSnapShot(null);
				encounterUnit.Unit.Garrison = garrison;

				Assert.Equal(-1, snapShot.EmpireIndex);
				Assert.Equal(GameEntityGUID.Zero, snapShot.GarrisonGUID);
			}
		}

		[Fact]
		public void ATargetingIntentionInAUnitReportComesBackForItsUnitThroughPackAndUnpack()
		{
			RoundUnitReport sent = new RoundUnitReport((GameEntityGUID)5UL, 0);
			sent.ReportInstruction(new UnitTargetingIntentionChangedInstruction((GameEntityGUID)5UL, null));
			System.IO.MemoryStream stream = new System.IO.MemoryStream();
			sent.Pack(new System.IO.BinaryWriter(stream));
			stream.Position = 0;
			RoundUnitReport received = new RoundUnitReport(GameEntityGUID.Zero, 0);
			received.Unpack(new System.IO.BinaryReader(stream));
			Assert.Equal((GameEntityGUID)5UL, Assert.IsType<UnitTargetingIntentionChangedInstruction>(Assert.Single(received.Instructions)).UnitGUID);
		}

		private static bool Spawns(RoundReport report, GameEntityGUID unit)
		{
			return report.RoundContenderReports.SelectMany((RoundContenderReport roundContenderReport) => roundContenderReport.RoundUnitReports).Any((RoundUnitReport roundUnitReport) => roundUnitReport.UnitGUID == unit && roundUnitReport.Instructions.OfType<UnitSpawnInstruction>().Any());
		}

		/// <summary>
		/// The unit the report says the unit targets.
		/// </summary>
		private static GameEntityGUID TargetOf(RoundReport report, GameEntityGUID unit)
		{
			RoundUnitReport roundUnitReport = report.RoundContenderReports.SelectMany((RoundContenderReport roundContenderReport) => roundContenderReport.RoundUnitReports).First((RoundUnitReport match) => match.UnitGUID == unit);
			return roundUnitReport.Instructions.OfType<UnitTargetChangeInstruction>().Last().TargetUnitGUID;
		}

		private static global::Game LaunchGame()
		{
			GameManagerTests.Start();
			GameManagerTests.Launch(null);
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			EncounterTests.RunFramesUntil(() => Services.GetService<IEndTurnService>().CanEndTurn(), 10.0);
			return game;
		}

		private static Army Army(global::Game game, int empireIndex)
		{
			return Assert.Single(game.Empires[empireIndex].GetAgency<DepartmentOfDefense>().Armies);
		}

		/// <summary>
		/// Units of the army's design join it, as the AI's unit production posts them.
		/// </summary>
		internal static void Reinforce(global::Game game, Army army, int count)
		{
			int expected = army.StandardUnits.Count + count;
			for (int index = 0; index < count; index++)
			{
				army.Empire.PlayerControllers.AI.PostOrder(new OrderSpawnUnit(army.Empire.Index, 0, false, army.StandardUnits[0].UnitDesign.Name, army.GUID, true));
			}

			EncounterTests.RunFramesUntil(() => army.StandardUnits.Count == expected, 10.0);
		}

		/// <summary>
		/// Both armies walk toward each other (the user's through the user's controller, the AI's
		/// through the AI's) until they stand side by side.
		/// </summary>
		internal static void MoveNextTo(global::Game game, Army army, Army other)
		{
			IWorldPositionningService worldPositionningService = game.Services.GetService<IWorldPositionningService>();
			WorldPosition middle = new WorldPosition((army.WorldPosition.Row + other.WorldPosition.Row) / 2, (army.WorldPosition.Column + other.WorldPosition.Column) / 2);
			WorldPosition next = middle.GetNeighbours(game.World.WorldParameters).First((WorldPosition neighbour) => worldPositionningService.GetDistance(neighbour, other.WorldPosition) < worldPositionningService.GetDistance(middle, other.WorldPosition));
			army.Empire.PlayerControllers.Client.PostOrder(new OrderGoTo(army.Empire.Index, army.GUID, middle));
			other.Empire.PlayerControllers.AI.PostOrder(new OrderGoTo(other.Empire.Index, other.GUID, next));
			EncounterTests.RunFramesUntil(() => army.WorldPosition == middle && other.WorldPosition == next, 10.0);
		}

		internal static void RunFramesUntil(Func<bool> condition, double seconds)
		{
			System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();
			while (!condition() && stopwatch.Elapsed.TotalSeconds < seconds)
			{
				PlayerLoop.RunFrame();
			}

			Assert.True(condition());
		}

		/// <summary>
		/// Plays the contenders of the encounter that begins as their players do: the user's through
		/// the user's controller, as the setup panel (fight), the deployment panel (ready), the world
		/// encounter (deployment done, round played) and the targeting panel (ready) post them; the AI
		/// empire's through its AI controller, as the AI's encounter layer would. Keeps the reports of
		/// the rounds played.
		/// </summary>
		private sealed class Players : IDisposable
		{
			private readonly global::Game game;

			private readonly IEncounterRepositoryService encounterRepositoryService;

			public Players(global::Game game)
			{
				this.game = game;
				this.RoundReports = new List<RoundReport>();
				this.Reports = new List<RoundReport>();
				this.encounterRepositoryService = game.Services.GetService<IEncounterRepositoryService>();
				this.encounterRepositoryService.EncounterRepositoryChange += this.EncounterRepositoryService_EncounterRepositoryChange;
			}

			public Encounter Encounter { get; private set; }

			/// <summary>
			/// Whether the user keeps deploying (is never ready for the battle).
			/// </summary>
			public bool HoldsDeployment { get; set; }

			/// <summary>
			/// Whether the AI's contenders retreat when the encounter is set up.
			/// </summary>
			public bool Retreats { get; set; }

			/// <summary>
			/// Called when a contender's targeting phase begins, before it is said ready.
			/// </summary>
			public Action<Contender> TargetingPhase { get; set; }

			public List<RoundReport> RoundReports { get; private set; }

			/// <summary>
			/// The reports of the targeting phases and of the rounds, as they came.
			/// </summary>
			public List<RoundReport> Reports { get; private set; }

			/// <summary>
			/// The report of the last targeting phase begun.
			/// </summary>
			public RoundReport TargetingReport { get; private set; }

			public void Dispose()
			{
				this.encounterRepositoryService.EncounterRepositoryChange -= this.EncounterRepositoryService_EncounterRepositoryChange;
			}

			public global::PlayerController PlayerControllerOf(Contender contender)
			{
				return (contender.Empire.Index == 0) ? contender.Empire.PlayerControllers.Client : contender.Empire.PlayerControllers.AI;
			}

			private void EncounterRepositoryService_EncounterRepositoryChange(object sender, EncounterRepositoryChangeEventArgs e)
			{
				Encounter encounter;
				if (e.Action != EncounterRepositoryChangeAction.Add || !this.encounterRepositoryService.TryGetValue(e.EncounterGUID, out encounter))
				{
					return;
				}

				this.Encounter = encounter;
				encounter.EncounterStateChange += this.Encounter_EncounterStateChange;
				encounter.ContenderStateChange += this.Encounter_ContenderStateChange;
				encounter.RoundUpdate += (object s, RoundUpdateEventArgs args) => this.RoundReports.Add(args.RoundReport);
				encounter.RoundUpdate += (object s, RoundUpdateEventArgs args) => this.Reports.Add(args.RoundReport);
				encounter.TargetingPhaseUpdate += (object s, TargetingPhaseStartEventArgs args) => this.TargetingReport = args.Report;
				encounter.TargetingPhaseUpdate += (object s, TargetingPhaseStartEventArgs args) => this.Reports.Add(args.Report);
			}

			private void Encounter_EncounterStateChange(object sender, EncounterStateChangeEventArgs e)
			{
				foreach (Contender contender in e.Encounter.Contenders)
				{
					if (e.EncounterState == EncounterState.Setup)
					{
						bool retreats = this.Retreats && contender.Empire.Index != 0;
						this.PlayerControllerOf(contender).PostOrder(new OrderReadyForDeployment(e.Encounter.GUID, contender.GUID, retreats ? EncounterOptionChoice.Simulated : EncounterOptionChoice.Manual, retreats));
					}
					else if (e.EncounterState == EncounterState.BattleIsPending)
					{
						this.PlayerControllerOf(contender).PostOrder(new OrderSetDeploymentFinished(e.Encounter.GUID, contender.GUID));
					}
				}
			}

			private void Encounter_ContenderStateChange(object sender, ContenderStateChangeEventArgs e)
			{
				Encounter encounter = (Encounter)sender;
				switch (e.ContenderState)
				{
				case ContenderState.Deployment:
					if (!this.HoldsDeployment || e.Contender.Empire.Index != 0)
					{
						this.PlayerControllerOf(e.Contender).PostOrder(new OrderReadyForBattle(encounter.GUID, e.Contender.GUID));
					}

					break;
				case ContenderState.TargetingPhaseInProgress:
					if (this.TargetingPhase != null)
					{
						this.TargetingPhase(e.Contender);
					}

					this.PlayerControllerOf(e.Contender).PostOrder(new OrderReadyForNextPhase(encounter.GUID, e.Contender.GUID));
					break;
				case ContenderState.RoundInProgress:
					this.PlayerControllerOf(e.Contender).PostOrder(new OrderReadyForNextRound(encounter.GUID, e.Contender.GUID));
					break;
				}
			}
		}
	}
}
