using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// The AI playing its empire's turns in a new game launched as the program launches it, on the data the
	/// project ships: the user's major empire and the AI's.
	/// </summary>
	[Collection("Framework")]
	public class AIPlayTests
	{
		/// <summary>
		/// Over the turns the user ends, the AI's turn runs every turn with no error of its own; the AI founds its
		/// city with its settler, its city (which produces from its districts) queues a settler to expand and it
		/// queues a technology to research; a second settler of the AI's walks toward another region to found a
		/// city there.
		/// </summary>
		[Fact]
		public void TheAIEmpirePlaysItsTurnsAndItsOrdersAreApplied()
		{
			GameManagerTests.Start();
			GameServer gameServer = GameManagerTests.Launch(null);
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			MajorEmpire aiEmpire = (MajorEmpire)game.Empires[1];
			using (AIErrors errors = new AIErrors())
			{
				DepartmentOfTheInterior departmentOfTheInterior = aiEmpire.GetAgency<DepartmentOfTheInterior>();
				DepartmentOfIndustry departmentOfIndustry = aiEmpire.GetAgency<DepartmentOfIndustry>();
				DepartmentOfScience departmentOfScience = aiEmpire.GetAgency<DepartmentOfScience>();
				AIPlayTests.PlayUntil(game, () => departmentOfTheInterior.Cities.Count > 0 && departmentOfIndustry.GetConstructionQueue(departmentOfTheInterior.Cities[0]).Length > 0 && departmentOfScience.GetTechnologyState("TechnologyDefinitionMarketplaceResources") != DepartmentOfScience.ConstructibleElement.State.Available);
				AIPlayer.PlayerState aiState;
				Assert.True(gameServer.AIScheduler.TryGetMajorEmpireAIState(aiEmpire, out aiState));
				Assert.Equal(AIPlayer.PlayerState.EmpireControlledByAI, aiState);
				City city = Assert.Single(departmentOfTheInterior.Cities);
				Assert.Equal("UnitDesignSettler", departmentOfIndustry.GetConstructionQueue(city).Peek().ConstructibleElement.Name.ToString());

				aiEmpire.PlayerControllers.Server.PostOrder(new OrderSpawnArmy(aiEmpire.Index, new WorldPosition(city.WorldPosition.Row, (short)(city.WorldPosition.Column - 1)), "UnitDesignSettler"));
				Army settler = null;
				AIPlayTests.PlayUntil(game, () => (settler = aiEmpire.GetAgency<DepartmentOfDefense>().Armies.FirstOrDefault()) != null);
				WorldPosition start = settler.WorldPosition;
				AIPlayTests.PlayUntil(game, () => settler.WorldPosition != start || aiEmpire.GetAgency<DepartmentOfTheInterior>().Cities.Count > 1);
				Assert.Empty(errors.Messages);
			}
		}

		/// <summary>
		/// The synchronous jobs the AI registers run on the main thread, each tick: a job that runs is kept for the
		/// next tick (and holds the turn: the repository is not empty), one that succeeds or fails leaves.
		/// </summary>
		[Fact]
		public void SynchronousJobsRunEachTickUntilTheyEnd()
		{
			GameManagerTests.Start();
			GameServer gameServer = GameManagerTests.Launch(null);
			AIPlayTests.PlayUntil((global::Game)gameServer.Game, () => gameServer.AIScheduler.Initialized);
			ISynchronousJobRepositoryAIHelper repository = AIScheduler.Services.GetService<ISynchronousJobRepositoryAIHelper>();
			ITickable tickable = (ITickable)repository;
			int runs = 0;
			int failures = 0;
			repository.RegisterSynchronousJob(() => ++runs < 3 ? SynchronousJobState.Running : SynchronousJobState.Success);
			repository.RegisterSynchronousJob(() => { failures++; return SynchronousJobState.Failure; });
			Assert.False(repository.IsEmpty);
			Assert.Equal(TickableState.NeedTick, tickable.State);

			tickable.Tick();
			Assert.Equal(1, runs);
			Assert.Equal(1, failures);
			Assert.False(repository.IsEmpty);
			tickable.Tick();
			tickable.Tick();
			Assert.Equal(3, runs);
			Assert.Equal(1, failures);
			Assert.True(repository.IsEmpty);
			Assert.Equal(TickableState.NoTick, tickable.State);
		}

		/// <summary>
		/// The world position helper compares positions by their distance to an origin, finds their middle, and
		/// scores a city founded on a position by what the tiles around it give.
		/// </summary>
		[Fact]
		public void WorldPositionHelperEvaluatesPositions()
		{
			GameManagerTests.Start();
			GameServer gameServer = GameManagerTests.Launch(null);
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			AIPlayTests.PlayUntil(game, () => gameServer.AIScheduler.Initialized);
			IWorldPositionEvaluationAIHelper helper = AIScheduler.Services.GetService<IWorldPositionEvaluationAIHelper>();
			WorldPosition origin = new WorldPosition(1, 1);
			WorldPosition near = new WorldPosition(1, 2);
			WorldPosition far = new WorldPosition(3, 4);
			WorldPosition result;

			helper.ComputeFarestPositionInList(new[] { near, far }, origin, out result);
			Assert.Equal(far, result);
			helper.ComputeClosestPositionInList(new[] { near, far }, origin, out result);
			Assert.Equal(near, result);
			helper.ComputeClosestPositionInList(new WorldPosition[0], origin, out result);
			Assert.False(result.IsValid);
			helper.ComputeBarycenter(new[] { origin, far }, out result);
			Assert.Equal(new WorldPosition(2, 2), result);
			Assert.True(helper.IsPositionInRange(origin, near, 1));
			Assert.False(helper.IsPositionInRange(origin, far, 1));

			WorldPositionScore[] scores = helper.GetWorldPositionColonizationScore(game.Empires[1], new[] { near, far });
			Assert.Equal(new[] { near, far }, scores.Select(score => score.WorldPosition));
			Assert.Equal(WorldPositionEvaluationAIHelper.ResourceNames, scores[0].Scores.Select(score => score.Name));
			int[] countByOrientation = new int[6];
			helper.ComputeCountByOrientation(near, ref countByOrientation);
			Assert.Contains(countByOrientation, count => count > 0);
		}

		/// <summary>
		/// The world atlas helper tells, for an empire, the regions it holds, those it can reach by land from its
		/// armies and cities, and how much of them it has seen.
		/// </summary>
		[Fact]
		public void WorldAtlasHelperKnowsTheRegionsOfEachEmpire()
		{
			GameManagerTests.Start();
			GameManagerTests.Launch(null);
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			MajorEmpire aiEmpire = (MajorEmpire)game.Empires[1];
			AIPlayTests.PlayUntil(game, () => aiEmpire.GetAgency<DepartmentOfTheInterior>().Cities.Count > 0);
			IWorldAtlasAIHelper atlas = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
			atlas.GetType().GetMethod("RunAIThread").Invoke(atlas, null);
			Region cityRegion = aiEmpire.GetAgency<DepartmentOfTheInterior>().Cities[0].Region;
			Region other = game.World.Regions.First(region => region.IsLand && region.City == null);

			Assert.True(atlas.IsRegionColonized(aiEmpire, cityRegion));
			Assert.False(atlas.IsRegionColonized(game.Empires[0], cityRegion));
			Assert.True(atlas.IsRegionColonizedBySomeone(cityRegion.Index));
			Assert.False(atlas.IsRegionColonizedBySomeone(other));
			Assert.True(atlas.IsContinentColonizedByEmpire(aiEmpire, cityRegion.ContinentID));
			Assert.True(atlas.IsRegionExplored(aiEmpire, cityRegion, 0.01f));
			Assert.True(atlas.GetRegionExplorationRatio(aiEmpire, cityRegion) > atlas.GetRegionExplorationRatio(aiEmpire, other) || atlas.GetRegionExplorationRatio(aiEmpire, other) == 1f);
			List<int> connected = new List<int>();
			atlas.ComputeConnectedRegion(aiEmpire, ref connected);
			Assert.Contains(cityRegion.Index, connected);
			atlas.ComputeRegionCandidateToColonization(aiEmpire, ref connected);
			Assert.DoesNotContain(cityRegion.Index, connected);
			Assert.Equal(1f / game.World.Regions.Count(region => region.IsLand), atlas.GetWorldColonizationRatio(aiEmpire));
			Assert.True(atlas.IsRegionPacified(aiEmpire, cityRegion));
		}

		/// <summary>
		/// An AI empire with the dissent trait asks for the dissent of the pacified villages in the regions another
		/// empire's city holds, paid from its diplomacy account (here it costs nothing), and none while the village
		/// is not pacified; its task posts the dissent, and the village dissents.
		/// </summary>
		[Fact]
		public void TheAIAsksForTheDissentOfPacifiedVillagesInOthersRegions()
		{
			GameManagerTests.Start();
			GameServer gameServer = GameManagerTests.Launch(null);
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			MajorEmpire aiEmpire = (MajorEmpire)game.Empires[1];
			AIPlayTests.PlayUntil(game, () => gameServer.AIScheduler.Initialized);
			AIPlayer_MajorEmpire aiPlayer;
			Assert.True(gameServer.AIScheduler.TryGetMajorEmpireAIPlayer(aiEmpire, out aiPlayer));
			AILayer_Dissent layer = aiPlayer.GetEntity<AIEntity_Empire>().GetLayer<AILayer_Dissent>();
			Village village = game.Empires.OfType<MinorEmpire>().SelectMany(minor => minor.GetAgency<BarbarianCouncil>().Villages).First();
			IWorldPositionningService worldPositionningService = game.Services.GetService<IWorldPositionningService>();
			WorldPosition site = village.Region.WorldPositions.First(position => position != village.WorldPosition && worldPositionningService.IsConstructible(position, WorldPositionning.PreventsDistrictTypeCenterConstruction, 0));
			game.Services.GetService<IVisibilityService>().SetWorldPositionAsExplored(site, game.Empires[0], 0);
			game.Empires[0].PlayerControllers.Server.PostOrder(new OrderCreateCity(0, site));
			AIPlayTests.PlayUntil(game, () => village.Region.City != null);
			DepartmentOfIndustry.ConstructibleElement roads = Databases.GetDatabase<DepartmentOfIndustry.ConstructibleElement>(false).GetValue("CityImprovementRoads");
			game.Empires[0].PlayerControllers.Server.PostOrder(new Cyrotor.Unity.Game.Orders.OrderQueueConstruction(0, village.Region.City.GUID, roads, string.Empty));
			aiEmpire.SimulationObject.Tags.AddTag(DownloadableContent16.FactionTraitDissent);
			Assert.True(layer.IsActive());
			Assert.Empty(layer.GetVillagesToDissent());

			village.SimulationObject.Tags.AddTag(Village.PacifiedVillage);
			Assert.Equal(new[] { village }, layer.GetVillagesToDissent());
			AIPlayTests.PlayUntil(game, () => layer.Tasks.Any());
			DissentTask task = Assert.Single(layer.Tasks);
			Assert.Equal(village.GUID, task.AssociateRequest.VillageGuid);
			Assert.Contains(task.AssociateRequest, aiPlayer.Blackboard.GetMessages<DissentRequest>(BlackboardLayerID.Empire));
			AIPlayTests.PlayUntil(game, () => village.PointOfInterest.SimulationObject.Tags.Contains(Village.DissentedVillage));
			Assert.Equal(EvaluableMessage.EvaluableMessageState.Obtained, task.AssociateRequest.EvaluationState);
			Assert.Empty(layer.GetVillagesToDissent());
		}

		/// <summary>
		/// The market ban term starts from its heuristic (nothing toward an empire still unknown), not from its
		/// definition's initial value.
		/// </summary>
		[Fact]
		public void TheMarketBanTermStartsFromItsHeuristic()
		{
			GameManagerTests.Start();
			GameServer gameServer = GameManagerTests.Launch(null);
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			AIPlayTests.PlayUntil(game, () => gameServer.AIScheduler.Initialized);
			AIPlayer_MajorEmpire aiPlayer;
			Assert.True(gameServer.AIScheduler.TryGetMajorEmpireAIPlayer((MajorEmpire)game.Empires[1], out aiPlayer));
			MarketBanTermAgent agent = new MarketBanTermAgent();
			agent.Initialize(new AgentDefinition { Name = "MarketBanTermAgent", InitialValue = 0.5f }, aiPlayer.GetEntity<AIEntity_Amas>().GetLayer<AILayer_DiplomacyAmas>().GetAgentGroupForEmpire(game.Empires[0]));

			agent.Reset();
			Assert.True(agent.Enable);
			Assert.Equal(0f, agent.Value);
		}

		/// <summary>
		/// A city is mature in dust when it makes more than the empire's net money shared among its cities.
		/// </summary>
		[Fact]
		public void ACityIsMatureInDustAboveTheEmpiresNetMoneyPerCity()
		{
			GameManagerTests.Start();
			GameServer gameServer = GameManagerTests.Launch(null);
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			MajorEmpire aiEmpire = (MajorEmpire)game.Empires[1];
			AIPlayTests.PlayUntil(game, () => gameServer.AIScheduler.Initialized && aiEmpire.GetAgency<DepartmentOfTheInterior>().Cities.Count > 0);
			City city = aiEmpire.GetAgency<DepartmentOfTheInterior>().Cities[0];
			city.SetPropertyBaseValue(SimulationProperties.NetCityMoney, 10f);
			aiEmpire.SetPropertyBaseValue(SimulationProperties.NetEmpireMoney, -5f);
			aiEmpire.Refresh(false);
			AIData_City data = new AIData_City();
			data.Initialize(city);
			typeof(AIData_City).GetField("numberOfCitiesForDustMaturity", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(data, 1);

			data.Load();
			Assert.Contains(data.MaturityDebugger, line => line.Contains(": True, cityResourceNet("));
		}

		/// <summary>
		/// The costliest improvement an AI city is rated against is priced for its own empire, not for the user's,
		/// whose production costs three times as much.
		/// </summary>
		[Fact]
		public void TheCostliestImprovementOfAnAICityIsPricedForItsOwnEmpire()
		{
			GameManagerTests.Start();
			GameServer gameServer = GameManagerTests.Launch(null);
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			MajorEmpire aiEmpire = (MajorEmpire)game.Empires[1];
			AIPlayTests.PlayUntil(game, () => gameServer.AIScheduler.Initialized && aiEmpire.GetAgency<DepartmentOfTheInterior>().Cities.Count > 0);
			IWorldPositionningService worldPositionningService = game.Services.GetService<IWorldPositionningService>();
			WorldPosition site = game.World.Regions.Where(region => region.IsLand && region.City == null).SelectMany(region => region.WorldPositions).First(position => worldPositionningService.IsConstructible(position, WorldPositionning.PreventsDistrictTypeCenterConstruction, 0));
			game.Services.GetService<IVisibilityService>().SetWorldPositionAsExplored(site, game.Empires[0], 0);
			game.Empires[0].PlayerControllers.Server.PostOrder(new OrderCreateCity(0, site));
			AIPlayTests.PlayUntil(game, () => game.Empires[0].GetAgency<DepartmentOfTheInterior>().Cities.Count > 0);
			game.Empires[0].AddDescriptor((Cyrotor.Unity.Simulation.SimulationDescriptor)new System.Xml.Serialization.XmlSerializer(typeof(Cyrotor.Unity.Simulation.SimulationDescriptor)).Deserialize(new System.IO.StringReader("<SimulationDescriptor Name='AIPlayTestsCostlier' Type='Class'><SimulationPropertyDescriptors><SimulationPropertyDescriptor Name='ProductionCostMultiplier' BaseValue='3'/></SimulationPropertyDescriptors></SimulationDescriptor>")), true);
			game.Empires[0].Refresh(false);

			((EntityInfoAIHelper)AIScheduler.Services.GetService<IEntityInfoAIHelper>()).RunAIThread();
			AIData_City data;
			Assert.True(AIScheduler.Services.GetService<IAIDataRepositoryAIHelper>().TryGetAIData(aiEmpire.GetAgency<DepartmentOfTheInterior>().Cities[0].GUID, out data));
			Assert.Equal(30f, data.HigherOfBuildingCost);
		}

		/// <summary>
		/// Both major empires played by the AI: an army of three of the one's attacks the other's army of one, next
		/// to it; the AI answers for both contenders (setup, deployment, readiness, each phase and round) and the
		/// battle is fought to its end: the stronger side wins, the beaten army leaves the game.
		/// </summary>
		[Fact]
		public void AnEncounterBetweenTwoAIArmiesIsFoughtToItsEndByTheAI()
		{
			GameManagerTests.Start();
			GameServer gameServer = GameManagerTests.Launch(null);
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			AIPlayTests.RunFramesUntil(() => gameServer.AIScheduler.Initialized && Services.GetService<IEndTurnService>().CanEndTurn());
			gameServer.AIScheduler.ChangeMajorEmpireAIState((MajorEmpire)game.Empires[0], AIPlayer.PlayerState.EmpireControlledByAI);
			Army attacker = Assert.Single(game.Empires[0].GetAgency<DepartmentOfDefense>().Armies);
			Army defender = Assert.Single(game.Empires[1].GetAgency<DepartmentOfDefense>().Armies);
			for (int index = 0; index < 2; index++)
			{
				game.Empires[0].PlayerControllers.Server.PostOrder(new OrderSpawnUnit(0, 0, false, attacker.StandardUnits[0].UnitDesign.Name, attacker.GUID, true));
			}

			IWorldPositionningService worldPositionningService = game.Services.GetService<IWorldPositionningService>();
			WorldPosition middle = new WorldPosition((attacker.WorldPosition.Row + defender.WorldPosition.Row) / 2, (attacker.WorldPosition.Column + defender.WorldPosition.Column) / 2);
			WorldPosition next = middle.GetNeighbours(game.World.WorldParameters).First((WorldPosition neighbour) => worldPositionningService.GetDistance(neighbour, defender.WorldPosition) < worldPositionningService.GetDistance(middle, defender.WorldPosition));
			game.Empires[0].PlayerControllers.Server.PostOrder(new OrderGoTo(0, attacker.GUID, middle));
			game.Empires[1].PlayerControllers.Server.PostOrder(new OrderGoTo(1, defender.GUID, next));
			AIPlayTests.RunFramesUntil(() => attacker.StandardUnits.Count == 3 && attacker.WorldPosition == middle && defender.WorldPosition == next);
			IEncounterRepositoryService encounterRepositoryService = game.Services.GetService<IEncounterRepositoryService>();
			Encounter encounter = null;
			EventHandler<EncounterRepositoryChangeEventArgs> added = (object sender, EncounterRepositoryChangeEventArgs e) => encounterRepositoryService.TryGetValue(e.EncounterGUID, out encounter);
			encounterRepositoryService.EncounterRepositoryChange += added;
			using (AIErrors errors = new AIErrors())
			{
				Ticket ticket;
				new ArmyAction_Attack().Execute(attacker, game.Empires[0].PlayerControllers.AI, out ticket, null, defender);
				AIPlayTests.RunFramesUntil(() => encounter != null && encounter.EncounterState == EncounterState.BattleHasEnded);
				encounterRepositoryService.EncounterRepositoryChange -= added;
				Assert.Empty(errors.Messages);
			}

			Assert.Equal(EncounterResult.Victory, encounter.GetEncounterResultForEmpire(game.Empires[0]));
			Assert.Equal(EncounterResult.Defeat, encounter.GetEncounterResultForEmpire(game.Empires[1]));
			Assert.Empty(game.Empires[1].GetAgency<DepartmentOfDefense>().Armies);
			Assert.False(attacker.IsInEncounter);
		}

		/// <summary>
		/// In a battle, the AI plays the strategy of the highest force ratio its contender's group reaches: the
		/// careful one when weaker, the bold one when twice as strong; none without strategies.
		/// </summary>
		[Fact]
		public void EncounterStrategyFollowsTheForceRatio()
		{
			AIEncounterStrategyDefinition careful = AIPlayTests.Strategy("Careful", 0f, "StrategyDefensive");
			AIEncounterStrategyDefinition bold = AIPlayTests.Strategy("Bold", 2f, "StrategyAggressive");

			Assert.Equal("StrategyDefensive", AILayer_Encounter.ChooseStrategy(new[] { careful, bold }, 0.5f).ToString());
			Assert.Equal("StrategyAggressive", AILayer_Encounter.ChooseStrategy(new[] { careful, bold }, 2.5f).ToString());
			Assert.True(StaticString.IsNullOrEmpty(AILayer_Encounter.ChooseStrategy(new AIEncounterStrategyDefinition[0], 1f)));
		}

		private static AIEncounterStrategyDefinition Strategy(string name, float forceRatio, string strategy)
		{
			return new AIEncounterStrategyDefinition
			{
				Name = name,
				Modifiers = new[] { new AIParameter.AIModifier(AILayer_Encounter.ForceRatioModifier, forceRatio) },
				Behaviors = new[] { new AIEncounterStrategyDefinition.ArchetypeBehavior { Archetype = AILayer_Encounter.DefaultArchetype, Strategy = strategy } }
			};
		}

		/// <summary>
		/// Runs frames (the turn is not ended) until the condition holds, for 30 seconds at most.
		/// </summary>
		private static void RunFramesUntil(Func<bool> condition)
		{
			System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();
			while (!condition() && stopwatch.Elapsed.TotalSeconds < 30.0)
			{
				PlayerLoop.RunFrame();
			}

			Assert.True(condition());
		}

		/// <summary>
		/// Runs frames, the user ending each turn, until the condition holds.
		/// </summary>
		private static void PlayUntil(global::Game game, Func<bool> condition)
		{
			IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
			for (int frame = 0; frame < 3000 && !condition(); frame++)
			{
				PlayerLoop.RunFrame();
				endTurnService.TryToEndTurn();
			}

			Assert.True(condition(), string.Format("turn {0}", game.Turn));
		}

		/// <summary>
		/// The AI's errors logged while it lives: a pass of an AI entity that threw, a helper or layer that stopped the
		/// AI's loading, or anything the AI itself reports as an error.
		/// </summary>
		private sealed class AIErrors : IDisposable
		{
			public AIErrors()
			{
				this.Messages = new List<string>();
				Diagnostics.MessageLogged += this.Diagnostics_MessageLogged;
			}

			public List<string> Messages { get; private set; }

			public void Dispose()
			{
				Diagnostics.MessageLogged -= this.Diagnostics_MessageLogged;
			}

			private void Diagnostics_MessageLogged(Diagnostics.LogMessage message)
			{
				if (message.Type == Diagnostics.LogType.Error && (message.Message.StartsWith("AIEntity error") || message.Message.StartsWith("[AI]") || message.Message.Contains("AIScheduler") || message.Message.Contains("AIHelper") || message.Message.Contains("AILayer") || message.Message.Contains("There was no group in the context") || message.Message.Contains("Can't found")))
				{
					lock (this.Messages)
					{
						this.Messages.Add(message.Message);
					}
				}
			}
		}
	}
}
