using System;
using System.Diagnostics;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// An army's journey over several turns in a game launched as the program launches one: the
	/// departments' passes as each turn begins give the units back their movement, and the army walks
	/// its path's next leg.
	/// </summary>
	[Collection("Framework")]
	public class ArmyTurnTests
	{
		/// <summary>
		/// The user's settlers are sent farther than a turn's move: they walk to the end of the first
		/// turn's move and wait there with their movement spent; the turns ended as the end-turn button
		/// ends them give it back, and the settlers walk on to the destination.
		/// </summary>
		[Fact]
		public void AnArmySentFartherThanATurnsMoveWalksOnOverTheNextTurns()
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			global::Empire empire = (global::Empire)playerController.Empire;
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			Army settlers = Assert.Single(empire.GetAgency<DepartmentOfDefense>().Armies);
			DepartmentOfTransportation departmentOfTransportation = empire.GetAgency<DepartmentOfTransportation>();
			WorldPosition start = settlers.WorldPosition;
			int rowStep = (start.Row < game.World.WorldParameters.Rows / 2) ? 4 : -4;
			int columnStep = (start.Column < game.World.WorldParameters.Columns / 2) ? 4 : -4;
			WorldPosition destination = new WorldPosition(start.Row + rowStep, start.Column + columnStep);

			playerController.PostOrder(new OrderGoTo(empire.Index, settlers.GUID, destination));
			ArmyTurnTests.RunUntil(() => departmentOfTransportation.ArmiesWithPendingGoToInstructions.Exists((ArmyGoToInstruction match) => match.ArmyGUID == settlers.GUID && !match.IsMoving));
			ArmyGoToInstruction instruction = departmentOfTransportation.ArmiesWithPendingGoToInstructions.Find((ArmyGoToInstruction match) => match.ArmyGUID == settlers.GUID);
			Assert.Equal(destination, instruction.WorldPath.Destination);
			WorldPosition firstStop = instruction.WorldPath.WorldPositions[instruction.WorldPath.ControlPoints[0]];
			Assert.NotEqual(destination, firstStop);
			Assert.Equal(firstStop, settlers.WorldPosition);
			Assert.Equal(0f, settlers.GetPropertyValue(SimulationProperties.MovementRatio));
			ArmyTurnTests.RunUntil(() => false, 0.5);
			Assert.Equal(firstStop, settlers.WorldPosition);

			for (int turn = 0; turn < 3 && settlers.WorldPosition != destination; turn++)
			{
				ResearchTests.EndTurn();
				ArmyTurnTests.RunUntil(() => settlers.WorldPosition == destination && !departmentOfTransportation.ArmiesWithPendingGoToInstructions.Exists((ArmyGoToInstruction match) => match.ArmyGUID == settlers.GUID));
			}

			Assert.Equal(destination, settlers.WorldPosition);
			Assert.True(game.Turn >= 1);
			Assert.True(settlers.GetPropertyValue(SimulationProperties.MovementRatio) > 0f);
			GameWorldOrderTests.QuitToTheMainMenu();
		}

		/// <summary>
		/// Runs frames until the condition holds or, the army's legs taking the game's time, the seconds
		/// given have passed.
		/// </summary>
		internal static void RunUntil(Func<bool> condition, double seconds = 5)
		{
			Stopwatch stopwatch = Stopwatch.StartNew();
			while (!condition() && stopwatch.Elapsed.TotalSeconds < seconds)
			{
				UnityEngine.PlayerLoop.RunFrame();
			}
		}
	}
}
