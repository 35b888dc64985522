/*
 * Unit tests for the AI library, each building its own small fixtures and driving them through
 * public calls, asserting the return code or state after every step. The generic behaviour tree is
 * driven through a Counter whose fields a test flips between calls. The BT-aliased tree is driven
 * through scripted nodes that replay queued states. The Amas test must run the Initialize and Load
 * enumerators to completion before Reset and Run. The Blackboard, compound-state and AIData tests
 * check message lifetimes, how often inner states are ended, and windowed averages.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.AI.SimpleBehaviorTree;
using Xunit;
using BT = Cyrotor.Unity.AI.BehaviourTree;

namespace Cyrotor.Tests
{
	public class AITests
	{
		// ---- Behaviour trees ----

		private class Counter
		{
			/// <summary>
			/// Drives the tree's condition: the sequence branch is taken only while Value is above
			/// 0.
			/// </summary>
			public int Value;
			/// <summary>
			/// Returned by the inner action, so a test can hold the sequence in Running and then
			/// release it with Success or Failure.
			/// </summary>
			public BehaviorNodeReturnCode Pending = BehaviorNodeReturnCode.Running;
		}

		/// <summary>Selector( Sequence( Condition(Value > 0), Action(Pending) ), Action(Success) ).</summary>
		private class CounterTree : BehaviorTree<Counter>
		{
			/// <summary>
			/// Incremented only by the selector's second child, so it shows how many times the
			/// sequence branch failed.
			/// </summary>
			public int FallbackRuns;

			public override string BehaviorName
			{
				get { return "Counter"; }
			}

			protected override BehaviorNode<Counter> GenerateRoot()
			{
				return new Selector<Counter>(
					new Sequence<Counter>(
						new Condition<Counter>(counter => counter.Value > 0),
						new Cyrotor.Unity.AI.SimpleBehaviorTree.Action<Counter>(counter => counter.Pending)),
					new Cyrotor.Unity.AI.SimpleBehaviorTree.Action<Counter>(counter => { this.FallbackRuns++; return BehaviorNodeReturnCode.Success; }));
			}
		}

		[Fact]
		public void BehaviourTreeRunsSequenceSelectorAndConditionNodes()
		{
			CounterTree tree = new CounterTree();
			tree.Initialize();
			Counter counter = new Counter { Value = 1 };

			// Condition true, action still running: the sequence and the selector run.
			Assert.Equal(BehaviorNodeReturnCode.Running, tree.Behave(counter));
			// Releasing the action lets the sequence, and through it the selector, succeed without
			// reaching the fallback.
			counter.Pending = BehaviorNodeReturnCode.Success;
			Assert.Equal(BehaviorNodeReturnCode.Success, tree.Behave(counter));
			Assert.Equal(0, tree.FallbackRuns);

			// Condition false: the sequence fails and the selector falls back.
			counter.Value = 0;
			// With Value 0 the condition fails, the sequence fails, and the selector runs its
			// second child, which succeeds and raises FallbackRuns from 0 to 1.
			Assert.Equal(BehaviorNodeReturnCode.Success, tree.Behave(counter));
			Assert.Equal(1, tree.FallbackRuns);
		}

		[Fact]
		public void SequenceResumesItsRunningChildAndFailsOnAnException()
		{
			int conditionChecks = 0;
			BehaviorNodeReturnCode pending = BehaviorNodeReturnCode.Running;
			Sequence<int> sequence = new Sequence<int>(
				new Condition<int>(value => { conditionChecks++; return true; }),
				new Cyrotor.Unity.AI.SimpleBehaviorTree.Action<int>(value => pending));
			Assert.Equal(BehaviorNodeReturnCode.Running, sequence.Behave(0));
			pending = BehaviorNodeReturnCode.Failure;
			Assert.Equal(BehaviorNodeReturnCode.Failure, sequence.Behave(0));
			// One check over two Behave calls shows the second call resumed at the running action
			// instead of restarting at the condition.
			Assert.Equal(1, conditionChecks);

			// A condition that throws counts as false.
			Condition<int> throwing = new Condition<int>(value => { throw new InvalidOperationException(); });
			Assert.Equal(BehaviorNodeReturnCode.Failure, throwing.Behave(0));
		}

		/// <summary>
		/// Replays its queued states one per Execute and then repeats the last one forever, because
		/// the final element is peeked, not dequeued; an empty queue makes Peek throw, so each node
		/// needs at least one state.
		/// </summary>
		private class FixedNode : BT.BehaviourTreeNode
		{
			public Queue<BT.State> States = new Queue<BT.State>();
			public int Runs;

			public override BT.State Execute(BT.BehaviourTree behaviourTree, params object[] parameters)
			{
				this.Runs++;
				return this.States.Count > 1 ? this.States.Dequeue() : this.States.Peek();
			}
		}

		private static FixedNode Node(params BT.State[] states)
		{
			FixedNode node = new FixedNode();
			foreach (BT.State state in states)
			{
				node.States.Enqueue(state);
			}
			return node;
		}

		[Fact]
		public void BehaviourTreeControllersFollowTheirRules()
		{
			// Sequence: waits on a running child, then resumes at it.
			FixedNode first = Node(BT.State.Success);
			FixedNode second = Node(BT.State.Running, BT.State.Success);
			// With false the tree executes the nodes it was given, which is why first.Runs can be
			// read afterwards.
			BT.BehaviourTree tree = new BT.BehaviourTree(new BT.BehaviourTreeNode_Sequence { Children = new BT.BehaviourTreeNode[] { first, second } }, false);
			Assert.True(tree.Initialize());
			Assert.Equal(BT.State.Running, tree.Execute());
			Assert.Equal(BT.State.Success, tree.Execute());
			// first ran once: the second Execute resumed at second instead of rerunning first.
			Assert.Equal(1, first.Runs);

			// Selector: fails only when every child fails; Parallel: fails at the first failure.
			Assert.Equal(BT.State.Success, new BT.BehaviourTreeNode_Selector { Children = new BT.BehaviourTreeNode[] { Node(BT.State.Failure), Node(BT.State.Success) } }.Execute(tree));
			Assert.Equal(BT.State.Failure, new BT.BehaviourTreeNode_Selector { Children = new BT.BehaviourTreeNode[] { Node(BT.State.Failure) } }.Execute(tree));
			// Trace: the first Execute sees Success and Running, giving Running; the second sees
			// Success and then the queued Failure, giving Failure.
			BT.BehaviourTreeNode_Parallel parallel = new BT.BehaviourTreeNode_Parallel { Children = new BT.BehaviourTreeNode[] { Node(BT.State.Success), Node(BT.State.Running, BT.State.Failure) } };
			Assert.Equal(BT.State.Running, parallel.Execute(tree));
			Assert.Equal(BT.State.Failure, parallel.Execute(tree));

			// Loop: a pass that succeeds asks for the next one until Count passes are done.
			BT.BehaviourTreeNode_Loop loop = new BT.BehaviourTreeNode_Loop { Count = 2, Children = new BT.BehaviourTreeNode[] { Node(BT.State.Success) } };
			// With Count 2, the first successful pass returns Running and the second returns
			// Success.
			Assert.Equal(BT.State.Running, loop.Execute(tree));
			Assert.Equal(BT.State.Success, loop.Execute(tree));

			// A tree built on shared data works on its own copy of the nodes; no root is Invalid.
			BT.BehaviourTreeNode_Sequence shared = new BT.BehaviourTreeNode_Sequence { Children = new BT.BehaviourTreeNode[] { Node(BT.State.Success) } };
			BT.BehaviourTree copy = new BT.BehaviourTree(shared, true);
			// A different child instance shows the nodes below the root are copied too, not only
			// the root.
			Assert.NotSame(shared.Children[0], ((BT.BehaviourTreeNode_Sequence)copy.Root).Children[0]);
			Assert.Equal(BT.State.Invalid, new BT.BehaviourTree().Execute());
		}

		// ---- Amas ----

		/// <summary>Depends on the agent "Base" of its group; its value is its own initial value.</summary>
		public class DependentAgent : Agent
		{
			public Agent BaseAgent;

			public override void Reset()
			{
				// Looked up again on each Reset, so it finds the Base sibling of whichever group
				// the agent belongs to.
				this.BaseAgent = this.ParentGroup.GetAgent("Base");
				base.Reset();
			}
		}

		/// <summary>
		/// The agent's class is named by its assembly-qualified name, here either Agent or
		/// DependentAgent.
		/// </summary>
		private static AgentDefinition AgentNamed(string name, float initialValue, Type type)
		{
			return new AgentDefinition { Name = name, InitialValue = initialValue, AssemblyQualifiedName = type.AssemblyQualifiedName };
		}

		/// <summary>
		/// Drains a coroutine synchronously, descending into any nested IEnumerator it yields;
		/// other yielded values are ignored.
		/// </summary>
		private static void RunToEnd(System.Collections.IEnumerator routine)
		{
			while (routine.MoveNext())
			{
				if (routine.Current is System.Collections.IEnumerator inner)
				{
					RunToEnd(inner);
				}
			}
		}

		[Fact]
		public void AmasGroupPassesCriticityToTheAgentsItsAgentsDependOn()
		{
			AmasDefinition rootDefinition = new AmasDefinition { Name = "Root", NumberOfCycles = 2, AgentDefinitions = new[] { AgentNamed("Global", 0.3f, typeof(Agent)) } };
			AgentGroupDefinition cityDefinition = new AgentGroupDefinition
			{
				Name = "City",
				AgentDefinitions = new[] { AgentNamed("Base", 0.2f, typeof(Agent)), AgentNamed("Dependent", 0.9f, typeof(DependentAgent)) }
			};
			Amas amas = new Amas(rootDefinition, "player");
			AgentGroup city = amas.AddChild(cityDefinition, "city");
			// Both are enumerators, run to the end in this order before Reset and Run.
			RunToEnd(amas.Initialize());
			RunToEnd(amas.Load());

			// Not evaluated before the first reset.
			Assert.True(float.IsNaN(city.GetAgent("Base").CriticityMax.Intensity));
			amas.Reset();
			amas.Run(-1);

			Agent baseAgent = city.GetAgent("Base");
			Assert.Equal(0.2f, baseAgent.Criticity.Intensity);
			// Base keeps its own 0.2, but its maximum becomes 0.9, taken from Dependent, which
			// points at it through BaseAgent.
			Assert.Equal(0.9f, city.GetAgentCriticityMaxIntensity("Base"));
			Assert.Same(city.GetAgent("Dependent"), baseAgent.CriticityMax.Source);
			Assert.Equal(0.3f, amas.GetAgentCriticityMaxIntensity("Global"));
			// An unknown agent name yields 0 rather than throwing.
			Assert.Equal(0f, city.GetAgentCriticityMaxIntensity("Missing"));

			// Paths reach the agents of the groups below; removing the context's group drops them.
			Assert.Single(new AgentGroupPath("Root/City").GetValidatedAgents(amas, "Dependent"));
			// A path naming a group that does not exist yields null, not an empty collection.
			Assert.Null(new AgentGroupPath("Root/Town").GetValidatedAgents(city, "Dependent"));
			Assert.True(amas.RemoveChild("city"));
			Assert.Null(new AgentGroupPath("Root/City").GetValidatedAgents(amas, "Dependent"));
		}

		[Fact]
		public void AdaptiveValueTrackerFindsAValueFromFeedbackAlone()
		{
			Assert.True(Amas.TestAVT());
			AdaptiveValueTracker tracker = new AdaptiveValueTracker(0.5f, 0f, 1f, 0.25f);
			// From 0.5, two Increase feedbacks bring the value to 1; the following Good feedback
			// leaves a step of 0.5/3, about 0.16667, compared to five decimal places.
			tracker.Adjust(AdaptiveValueTracker.Feedback.Increase);
			tracker.Adjust(AdaptiveValueTracker.Feedback.Increase);
			Assert.Equal(1f, tracker.Value);
			tracker.Adjust(AdaptiveValueTracker.Feedback.Good);
			Assert.Equal(0.5f / 3f, tracker.Step, 5);
		}

		// ---- Blackboard and AI data ----

		private class TestMessage : BlackboardMessage<int>
		{
			public TestMessage(int layer, int timeOut) : base(layer, timeOut)
			{
			}
		}

		[Fact]
		public void BlackboardTimesOutAndRemovesCancelledMessages()
		{
			Blackboard<int, TestMessage> blackboard = new Blackboard<int, TestMessage>();
			// Layer 1 holds two messages and layer 2 one; a time-out of -1 keeps other alive
			// through both Ticks, while 1 outlives the first Tick and is gone after the second.
			TestMessage lasting = new TestMessage(1, -1);
			TestMessage shortLived = new TestMessage(1, 1);
			TestMessage other = new TestMessage(2, -1);
			ulong lastingID = blackboard.AddMessage(lasting);
			ulong shortID = blackboard.AddMessage(shortLived);
			blackboard.AddMessage(other);
			Assert.NotEqual(0UL, lastingID);
			Assert.Equal(new[] { lasting, shortLived }, blackboard.GetMessages<TestMessage>(1));

			Assert.True(blackboard.CancelMessage(lasting));
			// Cancelling takes effect on the next Tick: until then the message can still be read
			// by its ID.
			Assert.Same(lasting, blackboard.GetMessage(lastingID));
			blackboard.Tick();
			Assert.Null(blackboard.GetMessage(lastingID));
			Assert.Same(shortLived, blackboard.GetMessage(shortID));
			blackboard.Tick();
			Assert.Null(blackboard.GetMessage(shortID));
			// Cancelling a message that has already been removed returns false.
			Assert.False(blackboard.CancelMessage(shortLived));
			Assert.Same(other, blackboard.FindFirst<TestMessage>(2, message => true));
		}

		// ---- State machines ----

		private class EndCountingState : Cyrotor.Unity.AI.SimpleStateMachine.State
		{
			public int Ends;
			public override StaticString Name { get { return (StaticString)"Inner"; } }
			public override void End() { this.Ends++; }
		}

		private class CompoundState : Cyrotor.Unity.AI.SimpleStateMachine.StateCompound
		{
			public readonly EndCountingState Inner = new EndCountingState();
			public override StaticString Name { get { return (StaticString)"Compound"; } }
			/// <summary>
			/// Registers the single inner state, whose End calls are counted.
			/// </summary>
			protected override void FillStateList() { this.RegisterState(this.Inner); }
		}

		private class EndCountingPlan : AIStateMachine_State<AIStrategicPlanDefinition>
		{
			public int Ends;
			public override StaticString Name { get { return (StaticString)"Inner"; } }
			public override void End() { this.Ends++; }
		}

		private class CompoundPlan : AIStateMachine_StateCompound<AIStrategicPlanDefinition>
		{
			public readonly EndCountingPlan Inner = new EndCountingPlan();
			public override StaticString Name { get { return (StaticString)"Compound"; } }
			protected override void FillStateList() { this.RegisterState(this.Inner); }
		}

		[Fact]
		public void LeavingACompoundStateEndsItsInnerStateOnce()
		{
			CompoundState compound = new CompoundState();
			compound.Initialize();
			compound.Update();
			compound.End();
			// Ends counts every End call, so 1 means leaving the compound ended its inner state
			// exactly once.
			Assert.Equal(1, compound.Inner.Ends);

			CompoundPlan plan = new CompoundPlan();
			// The plan variant's Initialize takes a definition argument; null is enough for this
			// test.
			plan.Initialize(null);
			plan.Update();
			plan.End();
			Assert.Equal(1, plan.Inner.Ends);
		}

		[Fact]
		public void AIDataAveragesItsLastValues()
		{
			// Keeps the last 2 values per name: Science's first value, 1, is dropped, leaving 0
			// and 0.5, which average 0.25.
			AIData data = new AIData(2);
			data.RegisterValue("Science", 1f);
			data.RegisterValue("Science", 0f);
			data.RegisterValue("Science", 0.5f);
			data.RegisterValue("War", 0.4f);
			Assert.Equal(0.25f, data.GetAverageValue("Science"));
			StaticString best = StaticString.Empty;
			// A null filter considers every name: War's 0.4 beats Science's 0.25, and the winning
			// name is written to best.
			Assert.Equal(0.4f, data.GetBestAverageValue(null, ref best));
			Assert.Equal((StaticString)"War", best);
			// With War filtered out, Science's 0.25 is the best average.
			Assert.Equal(0.25f, data.GetBestAverageValue(name => name != (StaticString)"War", ref best));
			Assert.Equal(0f, data.GetAverageValue("Unknown"));
		}
	}
}
