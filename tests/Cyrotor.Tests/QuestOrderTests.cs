using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Utilities.Maps;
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
	public class QuestOrderTests
	{
		/// <summary>
		/// The user's settler army talks (the parley action, as its button runs it) to a village
		/// next to it: the village's quest begins, its step begins and ends, and its completion
		/// gives the reward (a technology).
		/// </summary>
		[Fact]
		public void AnArmyTalkingToAVillageBeginsItsQuestWhoseCompletionGivesItsReward()
		{
			global::PlayerController playerController = ResearchTests.LaunchGame();
			global::Empire empire = (global::Empire)playerController.Empire;
			Army army = empire.GetAgency<DepartmentOfDefense>().Armies[0];
			PointOfInterest village = QuestOrderTests.PlaceVillageNextTo(army);
			List<Cyrotor.Unity.Event.Event> raised = new List<Cyrotor.Unity.Event.Event>();
			System.EventHandler<EventRaiseEventArgs> eventRaise = (sender, e) => raised.Add(e.RaisedEvent);
			Services.GetService<IEventService>().EventRaise += eventRaise;
			try
			{
				ArmyAction parley = Databases.GetDatabase<ArmyAction>(false).GetValue("ArmyActionParley");
				Ticket ticket;
				PostOrderResponse? response = null;
				parley.Execute(army, playerController, out ticket, (sender, e) => response = e.Result, village);
				QuestJournal questJournal = empire.GetAgency<DepartmentOfInternalAffairs>().QuestJournal;
				for (int frame = 0; frame < 300 && raised.OfType<EventQuestUpdated>().Count() < 2; frame++)
				{
					PlayerLoop.RunFrame();
				}

				Assert.Equal(PostOrderResponse.Processed, response);
				Quest quest = Assert.Single(questJournal.Read(QuestState.Completed));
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
		/// Places a village on a tile next to the army, as the program places the points of interest
		/// of the map it generated: from the map's table of them, of the shipped village template.
		/// </summary>
		internal static PointOfInterest PlaceVillageNextTo(Army army)
		{
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			PointOfInterestDefinition definition = new PointOfInterestDefinition();
			definition.PointOfInterestTemplateName = "PointOfInterestTemplateVillage";
			definition.WorldPosition = army.WorldPosition.GetNeighbours(game.World.WorldParameters).First();
			game.World.Atlas.RegisterMapInstance(new Map<PointOfInterestDefinition>(WorldAtlas.Tables.PointOfInterestDefinitions, new PointOfInterestDefinition[] { definition }));
			typeof(GameManager).GetMethod("CreatePointsOfInterest", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { game });
			return game.Services.GetService<IWorldPositionningService>().GetPointOfInterest(definition.WorldPosition);
		}
	}
}
