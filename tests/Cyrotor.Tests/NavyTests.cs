using System;
using System.Reflection;
using Cyrotor.Unity.AI.SimpleBehaviorTree;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// The navy AI: the strategies that set what each water region's commander does, and the
	/// fleets' behaviour trees.
	/// </summary>
	public class NavyTests
	{
		/// <summary>
		/// A garrison that answers every question with its default (no units, no movement).
		/// </summary>
		public class DefaultGarrison : DispatchProxy
		{
			/// <summary>
			/// Value types get their default and everything else null, so the garrison reports no
			/// units and no movement.
			/// </summary>
			protected override object Invoke(MethodInfo targetMethod, object[] args)
			{
				Type returnType = targetMethod.ReturnType;
				return (returnType.IsValueType && returnType != typeof(void)) ? Activator.CreateInstance(returnType) : null;
			}
		}

		private static NavyCommander AddCommander(AILayer_Navy layer, System.Action<NavyRegionData> facts)
		{
			// Each commander gets its own region data, linked both ways and added to the layer.
			NavyRegionData regionData = new NavyRegionData(new Region());
			facts(regionData);
			NavyCommander commander = new NavyCommander(layer);
			commander.RegionData = regionData;
			regionData.RegionCommander = commander;
			layer.NavyRegions.Add(regionData);
			layer.NavyCommanders.Add(commander);
			return commander;
		}

		[Fact]
		public void GloryDefendsHeldWatersAndHarassesHostileShores()
		{
			AILayer_Navy layer = new AILayer_Navy();
			NavyCommander fortressHeld = AddCommander(layer, data => data.ForteressOwned = 1);
			NavyCommander ownShores = AddCommander(layer, data => data.NumberOfMyCityOnTheBorder = 2);
			NavyCommander hostileShores = AddCommander(layer, data => data.NumberOfEnemyCityOnTheBorder = 2);
			NavyCommander elsewhere = AddCommander(layer, data => data.NumberOfEnemyCityOnTheBorder = 1);
			// One hostile city on the border is not enough for Glory to act, so this preset state
			// is expected to survive.
			elsewhere.CommanderState = NavyCommander.NavyCommanderState.Takeover;

			new NavyState_Glory(layer).Update();

			Assert.Equal(NavyCommander.NavyCommanderState.Defense, fortressHeld.CommanderState);
			Assert.Equal(NavyCommander.NavyCommanderState.Defense, ownShores.CommanderState);
			Assert.Equal(NavyCommander.NavyCommanderState.Harrass, hostileShores.CommanderState);
			Assert.Equal(NavyCommander.NavyCommanderState.Takeover, elsewhere.CommanderState);
		}

		[Fact]
		public void DefenseIdlesWatersWithoutFortressOrOwnShores()
		{
			AILayer_Navy layer = new AILayer_Navy();
			NavyCommander fortressHeld = AddCommander(layer, data => data.ForteressOwned = 1);
			NavyCommander ownShores = AddCommander(layer, data => data.NumberOfMyCityOnTheBorder = 1);
			NavyCommander hostileShores = AddCommander(layer, data => data.NumberOfEnemyCityOnTheBorder = 3);
			// Preset so the test shows Defense overwriting it with Inactive.
			hostileShores.CommanderState = NavyCommander.NavyCommanderState.Harrass;

			new NavyState_Defense(layer).Update();

			Assert.Equal(NavyCommander.NavyCommanderState.Defense, fortressHeld.CommanderState);
			Assert.Equal(NavyCommander.NavyCommanderState.Defense, ownShores.CommanderState);
			Assert.Equal(NavyCommander.NavyCommanderState.Inactive, hostileShores.CommanderState);
		}

		[Fact]
		public void BuildUpTakesTheRegionOnOwnShoresOverAHigherScore()
		{
			AILayer_Navy layer = new AILayer_Navy();
			NavyCommander open = AddCommander(layer, data => data.RegionScore = new HeuristicValue(30f));
			NavyCommander ownShores = AddCommander(layer, data =>
			{
				data.RegionScore = new HeuristicValue(5f);
				data.NumberOfMyCityOnTheBorder = 2;
			});
			// Preset so the test shows BuildUp overwriting a lower-ranked region with Inactive.
			open.CommanderState = NavyCommander.NavyCommanderState.Defense;

			new NavyState_BuildUp(layer).Update();

			// 5 + 100 + 2 * 10 + 10 (no fortress) = 135 against 30 + 10.
			Assert.Equal(NavyCommander.NavyCommanderState.BuildUp, ownShores.CommanderState);
			Assert.Equal(NavyCommander.NavyCommanderState.Inactive, open.CommanderState);
		}

		[Fact]
		public void FleetWithoutMovementEndsItsTurn()
		{
			NavyArmy army = new NavyArmy(new AILayer_Navy());
			// A garrison without movement, so the roaming tree can only end the turn.
			army.Garrison = DispatchProxy.Create<IGarrisonWithPosition, DefaultGarrison>();
			army.IsActive = true;
			// NeedRun makes the tick run the behaviour tree.
			army.BehaviorState = ArmyWithTask.ArmyBehaviorState.NeedRun;

			army.Tick();

			Assert.IsType<NavyBehavior_Roaming>(army.CurrentBehavior);
			Assert.Equal(BehaviorNodeReturnCode.Success, army.LastBehaviorReturnCode);
			Assert.Equal(ArmyWithTask.ArmyBehaviorState.Sleep, army.BehaviorState);
		}
	}
}
