using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// The quests that armies begin as they interact with the world's points of interest, in a game
	/// launched as the program launches one: the interaction's order, checked by the server, begins
	/// the quest the point of interest gives, and the quest's orders carry its steps and its end to
	/// the clients.
	/// </summary>
	[Collection("Framework")]
	public class QuestOrderTests : System.IDisposable
	{
		/// <summary>
		/// The player goes back to the main menu, which closes the game's session.
		/// </summary>
		public void Dispose()
		{
			GameWorldOrderTests.QuitToTheMainMenu();
		}

		/// <summary>
		/// The user's settler army, next to a minor empire's village, talks to it (the parley action,
		/// as its button runs it): the village's quest begins, its step begins and ends, and its
		/// completion gives the reward (a technology).
		/// </summary>
		[Fact]
		public void AnArmyTalkingToAVillageBeginsItsQuestWhoseCompletionGivesItsReward()
		{
			global::PlayerController playerController = ResearchTests.LaunchGame();
			global::Empire empire = (global::Empire)playerController.Empire;
			Army army = empire.GetAgency<DepartmentOfDefense>().Armies[0];
			PointOfInterest village = QuestOrderTests.BringNextToAVillage(army);
			List<Cyrotor.Unity.Event.Event> raised = new List<Cyrotor.Unity.Event.Event>();
			System.EventHandler<EventRaiseEventArgs> eventRaise = (sender, e) => raised.Add(e.RaisedEvent);
			Services.GetService<IEventService>().EventRaise += eventRaise;
			try
			{
				ArmyAction parley = Databases.GetDatabase<ArmyAction>(false).GetValue("ArmyActionParley");
				Ticket ticket;
				PostOrderResponse? response = null;
				parley.Execute(army, playerController, out ticket, (sender, e) => response = e.Result, village);
				for (int frame = 0; frame < 300 && raised.OfType<EventQuestUpdated>().Count() < 2; frame++)
				{
					PlayerLoop.RunFrame();
				}

				Assert.Equal(PostOrderResponse.Processed, response);
				Quest quest = Assert.Single(empire.GetAgency<DepartmentOfInternalAffairs>().QuestJournal.Read(QuestState.Completed));
				Assert.Equal("QuestVillageParley", (string)quest.QuestDefinition.Name);
				Assert.Equal(village.GUID, quest.QuestGiverGUID);
				Assert.Same(quest, raised.OfType<EventQuestBegun>().Single().Quest);
				Assert.Equal(0, raised.OfType<EventQuestStepChanged>().Single().NewStep);
				Assert.Equal(new[] { QuestState.Completed }, quest.StepStates);
				Assert.Same(quest, raised.OfType<EventQuestComplete>().Single().Quest);
				Assert.NotEqual(0, village.Interaction.Bits & empire.Bits);
				Assert.Equal(DepartmentOfScience.ConstructibleElement.State.Researched, empire.GetAgency<DepartmentOfScience>().GetTechnologyState("TechnologyDefinitionMarketplaceResources"));
			}
			finally
			{
				Services.GetService<IEventService>().EventRaise -= eventRaise;
			}
		}

		/// <summary>
		/// The server refuses an interaction with a point of interest out of the army's reach, and
		/// one that a quest locked for the empire (the lock counts, so two locks need two unlocks);
		/// an interaction accepted begins the village's quest once: the empire that has done it
		/// talks to the village again without a second one.
		/// </summary>
		[Fact]
		public void TheServerRefusesAnInteractionOutOfReachOrLockedAndBeginsAQuestOnce()
		{
			global::PlayerController playerController = ResearchTests.LaunchGame();
			global::Empire empire = (global::Empire)playerController.Empire;
			Army army = empire.GetAgency<DepartmentOfDefense>().Armies[0];
			PointOfInterest village = QuestOrderTests.BringNextToAVillage(army);
			QuestJournal questJournal = empire.GetAgency<DepartmentOfInternalAffairs>().QuestJournal;
			army.SetWorldPositionAndTeleport(new WorldPosition((short)(village.WorldPosition.Row + 3), village.WorldPosition.Column));
			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(playerController, QuestOrderTests.Talk(army, village)));
			army.SetWorldPositionAndTeleport(village.WorldPosition);

			global::PlayerController server = (global::PlayerController)empire.PlayerControllers.Server;
			ulong[] targets = new ulong[] { (ulong)village.GUID };
			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(server, new OrderLockInteraction(empire.Index, targets, true, "ArmyActionParley")));
			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(server, new OrderLockInteraction(empire.Index, targets, true, "ArmyActionParley")));
			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(server, new OrderLockInteraction(empire.Index, targets, false, "ArmyActionParley")));
			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(playerController, QuestOrderTests.Talk(army, village)));
			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(server, new OrderLockInteraction(empire.Index, targets, false, "ArmyActionParley")));
			Assert.False(village.Interaction.IsLocked(empire.Index, "ArmyActionParley"));

			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, QuestOrderTests.Talk(army, village)));
			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, QuestOrderTests.Talk(army, village)));
			Assert.Single(questJournal.Read(QuestState.Completed));
			Assert.Empty(questJournal.Read(QuestState.InProgress));
		}

		/// <summary>
		/// A quest's rewards are given when it completes, for the steps it completed (the step in
		/// progress completes with it), but those only shown; a failed quest gives none. The reward a quest puts on an army's killing is drawn as
		/// the army is destroyed; an unknown drop list puts none. A drop list's reward is its own pick; its fallback list is
		/// drawn from only when it picks nothing.
		/// </summary>
		[Fact]
		public void AQuestGivesTheRewardsOfItsCompletedStepsAndPutsRewardsOnArmies()
		{
			global::PlayerController playerController = ResearchTests.LaunchGame();
			global::Empire empire = (global::Empire)playerController.Empire;
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			QuestManager questManager = (QuestManager)game.Services.GetService<IQuestManagementService>();
			QuestDefinition questDefinition = Databases.GetDatabase<QuestDefinition>(false).GetValue("QuestVillageParley");
			DepartmentOfScience departmentOfScience = empire.GetAgency<DepartmentOfScience>();
			IDroppable technology = Droplist.GetReward(empire, Databases.GetDatabase<Droplist>(false).GetValue("DroplistQuestVillageParley"));
			Droplist withFallback = new Droplist { Droppables = new Droppable[] { new DroppableString { Value = "QuestOrderTestsReward" } }, XmlSerializableFallback = "DroplistQuestVillageParley" };
			Assert.Equal("QuestOrderTestsReward", Assert.IsType<DroppableString>(Droplist.GetReward(empire, withFallback)).Value);
			Assert.Same(technology, Droplist.GetReward(empire, new Droplist { XmlSerializableFallback = "DroplistQuestVillageParley" }));

			Quest failed = QuestOrderTests.BeginQuest(questManager, questDefinition, empire, new QuestReward(0, false, new IDroppable[] { technology }, null));
			failed.StepStates[0] = QuestState.Completed;
			questManager.CloseQuest(failed, empire, QuestState.Failed);
			Quest shown = QuestOrderTests.BeginQuest(questManager, questDefinition, empire, new QuestReward(0, false, new IDroppable[] { technology }, null, true));
			shown.StepStates[0] = QuestState.Completed;
			questManager.CloseQuest(shown, empire, QuestState.Completed);
			Assert.NotEqual(DepartmentOfScience.ConstructibleElement.State.Researched, departmentOfScience.GetTechnologyState("TechnologyDefinitionMarketplaceResources"));
			Quest completed = QuestOrderTests.BeginQuest(questManager, questDefinition, empire, new QuestReward(0, false, new IDroppable[] { technology }, null));
			completed.StepStates[0] = QuestState.InProgress;
			questManager.CloseQuest(completed, empire, QuestState.Completed);
			Assert.Equal(DepartmentOfScience.ConstructibleElement.State.Researched, departmentOfScience.GetTechnologyState("TechnologyDefinitionMarketplaceResources"));

			IQuestRewardRepositoryService questRewardRepositoryService = game.Services.GetService<IQuestRewardRepositoryService>();
			Army army = empire.GetAgency<DepartmentOfDefense>().Armies[0];
			questRewardRepositoryService.AddRewardForArmyKill(army.GUID, "QuestOrderTestsNoDroplist");
			Assert.Empty(questRewardRepositoryService.ArmiesKillRewards);
			questRewardRepositoryService.AddRewardForArmyKill(army.GUID, "DroplistQuestVillageParley");
			Assert.Equal("DroplistQuestVillageParley", (string)questRewardRepositoryService.ArmiesKillRewards[army.GUID].Name);
		}

		/// <summary>
		/// A quest saved while its definition had fewer steps (the data changed since) loads with
		/// fewer step states; its current step is then its definition's last.
		/// </summary>
		[Fact]
		public void AQuestSavedWithFewerStepsThanItsDefinitionLoads()
		{
			ResearchTests.LaunchGame();
			const string saved = "<Quest GUID=\"9\" EmpireBits=\"1\" QuestDefinitionName=\"QuestVillageParley\" QuestState=\"1\" TurnWhenStarted=\"0\" TurnWhenCompleted=\"-1\" QuestGiverGUID=\"0\"><StepStates Count=\"0\" /><QuestVariables Count=\"0\" /><QuestLocalizationVariables Count=\"0\" /><QuestRewards Count=\"0\" /></Quest>";
			using (Cyrotor.Xml.XmlReader reader = Cyrotor.Xml.XmlReader.Create(new System.IO.StringReader(saved)))
			{
				Quest quest = reader.ReadElementSerializable<Quest>();
				Assert.Empty(quest.StepStates);
				Assert.Equal(0, quest.GetCurrentStepIndex());
			}
		}

		/// <summary>
		/// A quest's world effect (a descriptor of the data) goes to every major empire, each told
		/// of it, and is taken back as the turn after its last begins (the quest manager's part of
		/// the server's turn); an effect the data lacks is refused.
		/// </summary>
		[Fact]
		public void AQuestWorldEffectGoesToTheEmpiresUntilItsTurnsAreOver()
		{
			global::PlayerController playerController = ResearchTests.LaunchGame();
			global::Empire empire = (global::Empire)playerController.Empire;
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			global::PlayerController server = (global::PlayerController)empire.PlayerControllers.Server;
			List<EventQuestGlobalEvent> raised = new List<EventQuestGlobalEvent>();
			System.EventHandler<EventRaiseEventArgs> eventRaise = (sender, e) => { if (e.RaisedEvent is EventQuestGlobalEvent) raised.Add((EventQuestGlobalEvent)e.RaisedEvent); };
			Services.GetService<IEventService>().EventRaise += eventRaise;
			try
			{
				const string effect = "TechnologyMarketplaceResources";
				Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(server, new OrderQuestWorldEffect("QuestOrderTestsNoEffect", true)));
				Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(server, new OrderQuestWorldEffect(effect, true, false, -1, 1)));
				MajorEmpire[] majorEmpires = game.Empires.OfType<MajorEmpire>().ToArray();
				Assert.All(majorEmpires, (MajorEmpire majorEmpire) => Assert.True(majorEmpire.SimulationObject.Tags.Contains(effect)));
				Assert.Equal(majorEmpires, raised.Select((EventQuestGlobalEvent e) => (MajorEmpire)e.Empire));

				QuestManager questManager = (QuestManager)game.Services.GetService<IQuestManagementService>();
				questManager.OnBeginTurn();
				Assert.True(empire.SimulationObject.Tags.Contains(effect));
				game.Turn++;
				questManager.OnBeginTurn();
				for (int frame = 0; frame < 60 && empire.SimulationObject.Tags.Contains(effect); frame++)
				{
					PlayerLoop.RunFrame();
				}

				Assert.All(majorEmpires, (MajorEmpire majorEmpire) => Assert.False(majorEmpire.SimulationObject.Tags.Contains(effect)));
				Assert.False(raised.Last().AddEffect);
			}
			finally
			{
				Services.GetService<IEventService>().EventRaise -= eventRaise;
			}
		}

		/// <summary>
		/// An order of an army of the empire talking (as the parley action posts it) to the point
		/// of interest.
		/// </summary>
		internal static OrderInteractWith Talk(Army army, PointOfInterest pointOfInterest)
		{
			OrderInteractWith order = new OrderInteractWith(army.Empire.Index, army.GUID, "ArmyActionParley");
			order.WorldPosition = army.WorldPosition;
			order.Tags.AddTag("Talk");
			order.TargetGUID = pointOfInterest.GUID;
			order.ArmyActionName = "ArmyActionParley";
			return order;
		}

		/// <summary>
		/// A quest of the definition in progress for the empire (begun as the quest manager begins
		/// them), with the reward.
		/// </summary>
		private static Quest BeginQuest(QuestManager questManager, QuestDefinition questDefinition, global::Empire empire, QuestReward questReward)
		{
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			Quest quest = new Quest(game.Services.GetService<IGameEntityRepositoryService>().GenerateGUID(), questDefinition, new QuestReward[] { questReward }, GameEntityGUID.Zero);
			quest.EmpireBits = empire.Bits;
			quest.QuestState = QuestState.InProgress;
			questManager.BeginQuest(quest, empire);
			return quest;
		}

		/// <summary>
		/// The nearest village of the world (a minor empire's, placed from the generated map); the
		/// army is brought to the tile beside it, on its side.
		/// </summary>
		internal static PointOfInterest BringNextToAVillage(Army army)
		{
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			IWorldPositionningService worldPositionningService = game.Services.GetService<IWorldPositionningService>();
			PointOfInterest village = game.World.Regions.Where((Region region) => region.MinorEmpire != null).SelectMany((Region region) => region.PointOfInterests).Where((PointOfInterest pointOfInterest) => pointOfInterest.Type == "Village").OrderBy((PointOfInterest pointOfInterest) => worldPositionningService.GetDistance(army.WorldPosition, pointOfInterest.WorldPosition)).First();
			army.SetWorldPositionAndTeleport(new WorldPosition(village.WorldPosition.Row, (short)(village.WorldPosition.Column + ((army.WorldPosition.Column < village.WorldPosition.Column) ? -1 : 1))));
			return village;
		}
	}
}
