using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// A new game from the main menu, on the data the project ships, and what it begins with.
	/// </summary>
	[Collection("Framework")]
	public class NewGameTests
	{
		/// <summary>
		/// The user's settler army, at its start, is sent a tile away through the user's player controller, then
		/// founds the city of its region through the colonization army action, as the action's button does.
		/// </summary>
		[Fact]
		public void TheUsersSettlerWalksAndFoundsTheCityOfItsRegion()
		{
			GameManagerTests.Start();
			GameManagerTests.Launch(null);
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			NewGameTests.RunFramesUntil(() => Services.GetService<IEndTurnService>().CanEndTurn());
			global::PlayerController playerController = (global::PlayerController)game.Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
			MajorEmpire empire = (MajorEmpire)playerController.Empire;
			Army settlers = Assert.Single(empire.GetAgency<DepartmentOfDefense>().Armies);
			WorldPosition destination = new WorldPosition(settlers.WorldPosition.Row, settlers.WorldPosition.Column + 1);

			playerController.PostOrder(new OrderGoTo(empire.Index, settlers.GUID, destination));
			NewGameTests.RunFramesUntil(() => settlers.WorldPosition == destination);
			ArmyAction colonization = Databases.GetDatabase<ArmyAction>(false).GetValue("ArmyActionColonization");
			List<StaticString> failureFlags = new List<StaticString>();
			Assert.True(colonization.CanExecute(settlers, ref failureFlags), string.Join(", ", failureFlags));
			Ticket ticket;
			colonization.Execute(settlers, playerController, out ticket, null);
			DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
			NewGameTests.RunFramesUntil(() => empire.GetAgency<DepartmentOfDefense>().Armies.Count == 0);

			City city = Assert.Single(departmentOfTheInterior.Cities);
			Assert.Equal(destination, city.WorldPosition);
			Assert.Same(city, game.Services.GetService<IWorldPositionningService>().GetRegion(destination).City);
		}

		private static void RunFramesUntil(System.Func<bool> condition)
		{
			for (int frame = 0; frame < 600 && !condition(); frame++)
			{
				PlayerLoop.RunFrame();
			}

			Assert.True(condition());
		}
	}
}
