/*
 * Runs quests against a small game built in code: StartGame wires an event manager, a
 * single-player session, a game on turn 3 with one major empire, an entity repository and a quest
 * manager, and registers them as services. It first remembers whatever services were registered
 * before, and Dispose puts those back. Quest definitions come from CreateDefinition as a sequence
 * of behaviour tree nodes. The tests trigger quests, feed them events through EventManager.Notify,
 * and read back step and quest states. Other tests check step instructions, reward packing, XML
 * round trips of targets, and step variables, mostly on hand-built quests. Coroutines run to their
 * end in a single call through Run.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// The quests of a game: the quest manager triggers a quest, runs its behaviour tree on the
	/// game's events and applies the instructions the tree pushes (steps, quest state).
	/// </summary>
	public class QuestTests : IDisposable
	{
		/// <summary>
		/// Shared by StartGame and Dispose; it stays null for tests that never start a game, and
		/// then Dispose leaves the services alone.
		/// </summary>
		private static ISessionService sessionService;

		/// <summary>
		/// Holds the session, game and event services found before StartGame, in the same order as
		/// the type array in Dispose; a null entry means none was registered.
		/// </summary>
		private static object[] previousServices;

		/// <summary>
		/// The test's session closes, and the services it registered give way to those it found (or to
		/// none), so that the program that another test starts binds its own.
		/// </summary>
		public void Dispose()
		{
			if (QuestTests.sessionService != null)
			{
				QuestTests.sessionService.ReleaseSession();
				QuestTests.sessionService = null;
				// The container is read through the non-public static field of Services, so that
				// services can be removed as well as added.
				ServiceContainer container = (ServiceContainer)typeof(Services).GetField("container", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
				Type[] types = new Type[] { typeof(ISessionService), typeof(IGameService), typeof(IEventService) };
				for (int index = 0; index < types.Length; index++)
				{
					container.RemoveService(types[index]);
					// A type that had no earlier service is left unregistered rather than bound to
					// this test's instance.
					if (QuestTests.previousServices[index] != null)
					{
						container.AddService(types[index], QuestTests.previousServices[index]);
					}
				}
			}
		}

		[Fact]
		public void TriggeredQuestAdvancesItsStepsOnTheGameEventsAndCompletes()
		{
			QuestManager questManager;
			EventManager eventManager;
			global::Empire empire = QuestTests.StartGame(out questManager, out eventManager);
			QuestDefinition definition = QuestTests.CreateDefinition("QuestGather", new string[] { "Gather", "Return" }, new BehaviourTreeNode[]
			{
				new QuestBehaviourTreeNode_Action_UpdateStep { StepName = "Gather", State = QuestState.InProgress },
				new QuestBehaviourTreeNode_Decorator_BeginTurn(),
				new QuestBehaviourTreeNode_Action_UpdateStep { StepName = "Gather", State = QuestState.Completed },
				new QuestBehaviourTreeNode_Action_UpdateQuest { State = QuestState.Completed }
			});
			List<Cyrotor.Unity.Event.Event> raised = new List<Cyrotor.Unity.Event.Event>();
			eventManager.EventRaise += (sender, e) => raised.Add(e.RaisedEvent);

			// The first action runs at once on trigger, so step Gather is already in progress when
			// ForceTrigger returns. A second trigger while the quest is live is refused with its
			// own reason.
			Assert.Equal(QuestManager.ReasonTriggered, questManager.ForceTrigger(definition, empire, false));
			Quest quest = Assert.Single(questManager.AsEnumerable(empire.Index));
			Assert.Equal(new[] { QuestState.InProgress, QuestState.Unstarted }, quest.StepStates);
			Assert.Equal(QuestManager.ReasonAlreadyInProgress, questManager.ForceTrigger(definition, empire, false));

			// Events the tree does not wait for leave it waiting.
			eventManager.Notify(new EventQuestBegun(empire, quest));
			Assert.Equal(QuestState.InProgress, quest.QuestState);
			((global::Game)Services.GetService<IGameService>().Game).Turn = 4;
			// The begin-turn decorator lets the sequence go on: Gather completes, then the quest
			// completes. Step Return is never touched and stays Unstarted.
			eventManager.Notify(new EventBeginTurn(4));

			Assert.Equal(QuestState.Completed, quest.QuestState);
			Assert.Equal(new[] { QuestState.Completed, QuestState.Unstarted }, quest.StepStates);
			Assert.Equal(4, quest.TurnWhenCompleted);
			// A completed quest no longer belongs to the manager, and the completion event is the
			// last one raised.
			Assert.False(questManager.Contains(quest.GUID));
			Assert.Same(quest, Assert.IsType<EventQuestComplete>(raised[raised.Count - 1]).Quest);
		}

		[Fact]
		public void QuestWhoseTreeFailsFailsOnTheStepInProgress()
		{
			QuestManager questManager;
			EventManager eventManager;
			global::Empire empire = QuestTests.StartGame(out questManager, out eventManager);
			QuestDefinition definition = QuestTests.CreateDefinition("QuestLater", new string[] { "Wait" }, new BehaviourTreeNode[]
			{
				new QuestBehaviourTreeNode_Action_UpdateStep { StepName = "Wait", State = QuestState.InProgress },
				new QuestBehaviourTreeNode_Decorator_BeginTurn()
			});
			EventQuestFailed failed = null;
			// Only an EventQuestFailed replaces the captured value; any other event leaves it
			// unchanged.
			eventManager.EventRaise += (sender, e) => failed = (e.RaisedEvent as EventQuestFailed) ?? failed;
			questManager.ForceTrigger(definition, empire, true);
			Quest quest = Assert.Single(questManager.AsEnumerable(empire.Index));

			// The decorator refuses the turn the quest started on.
			eventManager.Notify(new EventBeginTurn(3));

			Assert.Equal(QuestState.Failed, quest.QuestState);
			// The step that was in progress turns Failed, and its rank 0 is the index of Wait, the
			// only step.
			Assert.Equal(new[] { QuestState.Failed }, quest.StepStates);
			Assert.Same(quest, failed.Quest);
			Assert.Equal(0, failed.FailedStepRank);
			// The failed quest is dropped from the empire's quests.
			Assert.Empty(questManager.AsEnumerable(empire.Index));
		}

		[Fact]
		public void StepInstructionChangesOnlyAStepOfTheQuestAndMayHideItsRewards()
		{
			QuestManager questManager;
			EventManager eventManager;
			QuestTests.StartGame(out questManager, out eventManager);
			// The tree is empty because the quest is built by hand and the instructions run
			// directly, without a manager.
			QuestDefinition definition = QuestTests.CreateDefinition("QuestSteps", new string[] { "First", "Second" }, new BehaviourTreeNode[0]);
			QuestReward reward = new QuestReward(1, false, new IDroppable[0], "%Reward");
			Quest quest = new Quest((GameEntityGUID)7UL, definition, new QuestReward[] { reward }, GameEntityGUID.Zero);

			// Index 1 is the second step. The third argument hides the quest's rewards, as the
			// reward assertion shows.
			Assert.True(new QuestInstruction_UpdateStep(1, QuestState.InProgress, true).Execute(quest));
			// Index 2 is past the last of the two steps, so the instruction returns false and
			// leaves the states alone.
			Assert.False(new QuestInstruction_UpdateStep(2, QuestState.Completed).Execute(quest));

			Assert.Equal(new[] { QuestState.Unstarted, QuestState.InProgress }, quest.StepStates);
			Assert.True(reward.Hidden);
			// The current step is the one in progress, index 1.
			Assert.Equal(1, quest.GetCurrentStepIndex());
		}

		[Fact]
		public void RewardIsPackedWithoutTheDroppablesItsLoadLeftEmpty()
		{
			// The null droppable is dropped when packing, so only the string one comes back.
			QuestReward reward = new QuestReward(1, false, new IDroppable[] { null, new DroppableString { Value = "QuestTestsReward" } }, "%Reward");
			System.IO.MemoryStream stream = new System.IO.MemoryStream();
			System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream);
			reward.Serialize(writer);
			// The trailing 42 shows that Deserialize consumes exactly the bytes Serialize wrote,
			// no more and no less.
			writer.Write(42);

			stream.Position = 0;
			System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);
			QuestReward read = new QuestReward();
			read.Deserialize(reader);
			Assert.Equal("QuestTestsReward", Assert.IsType<DroppableString>(Assert.Single(read.Droppables)).Value);
			Assert.Equal(42, reader.ReadInt32());
		}

		[Fact]
		public void QuestTargetsReadBackWhatTheyWrite()
		{
			// Each target kind is written into its own element and read back on its own.
			foreach (QuestTarget target in new QuestTarget[] { new QuestTargetEmpire { EmpireIndex = 2 }, new QuestTargetRegion { RegionIndex = 3 }, new QuestTargetGameEntity((GameEntityGUID)4UL), new QuestTargetWorldPosition(new WorldPosition(5, 6)) })
			{
				System.IO.StringWriter text = new System.IO.StringWriter();
				using (Cyrotor.Xml.XmlWriter writer = Cyrotor.Xml.XmlWriter.Create(text))
				{
					writer.WriteStartElement("QuestTarget");
					target.WriteXml(writer);
					writer.WriteEndElement();
				}

				using (Cyrotor.Xml.XmlReader reader = Cyrotor.Xml.XmlReader.Create(new System.IO.StringReader(text.ToString())))
				{
					// The reader rebuilds the target's type from the element's
					// AssemblyQualifiedName attribute, which WriteXml must therefore write.
					QuestTarget read = (QuestTarget)Activator.CreateInstance(Type.GetType(reader.GetAttribute("AssemblyQualifiedName")));
					read.ReadXml(reader);
					reader.ReadEndElement("QuestTarget");
					Assert.True(target.Equals(read));
					// EOF confirms that reading consumed the whole document.
					Assert.True(reader.EOF);
				}
			}
		}

		[Fact]
		public void BehaviourGivesEachStepAProgressionVariableAndFailsWhenTheStepCheckFails()
		{
			QuestManager questManager;
			EventManager eventManager;
			global::Empire empire = QuestTests.StartGame(out questManager, out eventManager);
			QuestDefinition definition = QuestTests.CreateDefinition("QuestCount", new string[] { "Count" }, new BehaviourTreeNode[0]);
			// With a range of 2 to 5, the step's variable Count starts at 2 and its progression
			// string reads 2/5.
			definition.Steps[0].ProgressionRange = new QuestStepProgressionRange { StartValue = 2, EndValue = 5 };
			Quest quest = new Quest((GameEntityGUID)8UL, definition);
			QuestBehaviour questBehaviour = new QuestBehaviour(quest, empire, new QuestVariable[] { new QuestVariable("Target", new QuestRegisterVariable(3)) }, new QuestInstruction[0], new Dictionary<Region, List<string>>());

			QuestRegisterVariable count;
			Assert.True(questBehaviour.TryGetQuestVariableValueByName<QuestRegisterVariable>("Count", out count));
			Assert.Equal(2, count.Value);
			Assert.Equal("2/5", quest.GetNonGlobalProgressionString("Count").ToString());

			QuestBehaviourTreeNode_ConditionCheck_IsStepOnState check = new QuestBehaviourTreeNode_ConditionCheck_IsStepOnState { StepName = "Count", State = QuestState.InProgress };
			// The step is still Unstarted, so a check that asks for InProgress fails until the
			// state is set by hand.
			Assert.Equal(Cyrotor.Unity.AI.BehaviourTree.State.Failure, check.CheckCondition(questBehaviour, null));
			quest.StepStates[0] = QuestState.InProgress;
			Assert.Equal(Cyrotor.Unity.AI.BehaviourTree.State.Success, check.CheckCondition(questBehaviour, null));

			// A check may count on the step's variable, which holds a register variable.
			QuestBehaviourTreeNode_ConditionCheck_TilesTerraformed terraformed = new QuestBehaviourTreeNode_ConditionCheck_TilesTerraformed { VolcanoformedCountVarName = "Count", VolcanoformTargetVarName = "Target" };
			Assert.True(terraformed.Initialize(questBehaviour));
			Assert.Equal(Cyrotor.Unity.AI.BehaviourTree.State.Failure, terraformed.CheckCondition(questBehaviour, null));
			// count is the object the behaviour holds, so raising it to the target of 3 turns the
			// check's result to Success.
			count.Value = 3;
			Assert.Equal(Cyrotor.Unity.AI.BehaviourTree.State.Success, terraformed.CheckCondition(questBehaviour, null));
		}

		/// <summary>
		/// A game on turn 3 with one major empire, its entity repository and quest manager ignited as
		/// the game's ancillaries are, the event service, and a single-player session.
		/// </summary>
		private static global::Empire StartGame(out QuestManager questManager, out EventManager eventManager)
		{
			// Captured before anything is registered, in the order session, game, event, which
			// Dispose relies on.
			QuestTests.previousServices = new object[] { Services.GetService<ISessionService>(), Services.GetService<IGameService>(), Services.GetService<IEventService>() };
			eventManager = new GameObject("EventManager").AddComponent<EventManager>();
			QuestTests.Run(eventManager.BindServices());
			QuestTests.sessionService = new GameObject("SessionManager").AddComponent<SessionManager>();
			Services.AddService<ISessionService>(QuestTests.sessionService);
			QuestTests.sessionService.CreateSession().Open(SessionMode.Single, 1);
			global::Game game = new GameObject("Game").AddComponent<global::Game>();
			global::Empire empire = new MajorEmpire("Empire#0", null, 0);
			// Index 0 is the key the tests pass to AsEnumerable when listing the empire's quests.
			empire.Index = 0;
			game.Empires = new global::Empire[] { empire };
			// Turn 3 is the turn quests start on; the failing-quest test relies on the decorator
			// refusing that same turn.
			game.Turn = 3;
			Services.AddService<IGameService>(new QuestTestGameService(game));
			// The repository is ignited before the quest manager, and both after the game service
			// is registered.
			QuestTests.Run(new GameObject("GameEntityRepository").AddComponent<GameEntityRepository>().Ignite(game));
			questManager = new GameObject("QuestManager").AddComponent<QuestManager>();
			QuestTests.Run(questManager.Ignite(game));
			return empire;
		}

		/// <summary>
		/// Builds a definition whose root runs the given nodes in order, with one step per name, in
		/// the same order as the names.
		/// </summary>
		private static QuestDefinition CreateDefinition(string name, string[] stepNames, BehaviourTreeNode[] sequence)
		{
			QuestDefinition definition = new QuestDefinition();
			definition.XmlSerializableName = name;
			definition.Root = new BehaviourTreeNode_Sequence { Children = sequence };
			definition.Steps = new QuestStep[stepNames.Length];
			for (int index = 0; index < stepNames.Length; index++)
			{
				definition.Steps[index] = new QuestStep();
				// Name is set through reflection with a StaticString built from the plain step
				// name.
				typeof(QuestStep).GetProperty("Name").SetValue(definition.Steps[index], new StaticString(stepNames[index]));
			}

			return definition;
		}

		/// <summary>
		/// Drives a coroutine to its end by hand, stepping into each nested IEnumerator it yields;
		/// any other yielded value is skipped, so no frame ever passes.
		/// </summary>
		private static void Run(System.Collections.IEnumerator coroutine)
		{
			while (coroutine.MoveNext())
			{
				System.Collections.IEnumerator inner = coroutine.Current as System.Collections.IEnumerator;
				if (inner != null)
				{
					QuestTests.Run(inner);
				}
			}
		}

		/// <summary>
		/// Only hands out the given game: its events are never raised, and CreateGame and
		/// ReleaseGame do nothing.
		/// </summary>
		private class QuestTestGameService : IGameService
		{
			public QuestTestGameService(IGame game)
			{
				this.Game = game;
			}

			public event EventHandler<CreateGameCompleteEventArgs> CreateGameComplete;

			public event EventHandler<CreateGameProgressChangeEventArgs> CreateGameProgressChange;

			public event EventHandler<GameChangeEventArgs> GameChange;

			public IGame Game { get; private set; }

			public void CreateGame()
			{
			}

			public void ReleaseGame()
			{
			}
		}
	}
}
