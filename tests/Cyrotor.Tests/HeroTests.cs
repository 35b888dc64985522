using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// The fate of a hero of the user's empire, in a game launched as the program launches one:
	/// made of the hero profile the game ships (as a hero dropped by a quest is), injured and healed
	/// over the turns, captured by the AI's empire and released; and the game's hero management.
	/// </summary>
	[Collection("Framework")]
	public class HeroTests
	{
		[Fact]
		public void AnInjuredHeroIsLockedUntilItsTurnsOfHealingHavePassed()
		{
			global::PlayerController playerController = ResearchTests.LaunchGame();
			global::Empire empire = (global::Empire)playerController.Empire;
			Unit hero = HeroTests.GenerateHero(playerController);

			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, new OrderInjureHero(empire.Index, hero.GUID)));
			Assert.Equal(2, DepartmentOfEducation.LockedRemainingTurns(hero));
			Assert.False(DepartmentOfEducation.CanAssignHero(hero));
			ResearchTests.EndTurn();
			Assert.Equal(1, DepartmentOfEducation.LockedRemainingTurns(hero));
			ResearchTests.EndTurn();
			Assert.True(DepartmentOfEducation.CanAssignHero(hero));
		}

		[Fact]
		public void AHeroCapturedIsHeldByItsJailerUntilItReleasesIt()
		{
			global::PlayerController playerController = ResearchTests.LaunchGame();
			global::Empire empire = (global::Empire)playerController.Empire;
			MajorEmpire other = ResearchTests.OtherEmpire(empire);
			DepartmentOfEducation jailer = other.GetAgency<DepartmentOfEducation>();
			Unit hero = HeroTests.GenerateHero(playerController);

			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(empire.PlayerControllers.Server, new OrderCaptureHero(empire.Index, hero.GUID, other.Index), () => DepartmentOfEducation.IsCaptured(hero)));
			Assert.Same(other, empire.GetAgency<DepartmentOfEducation>().GetJailerEmpire(hero.GUID));
			Assert.Equal(hero.GUID, Assert.Single(jailer.Prisoners).UnitGuid);
			Assert.False(DepartmentOfEducation.CanAssignHero(hero));

			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(other.PlayerControllers.AI, new OrderReleasePrisoner(other.Index, hero.GUID), () => !DepartmentOfEducation.IsCaptured(hero)));
			Assert.Empty(jailer.Prisoners);
			Assert.Contains(hero, empire.GetAgency<DepartmentOfEducation>().Heroes);
		}

		/// <summary>
		/// A hero that heals is restored at once; the server refuses to injure a locked hero, to
		/// restore a sound one, to have an empire capture its own hero, and to release a prisoner
		/// the empire does not hold.
		/// </summary>
		[Fact]
		public void AHeroRestoredHealsAtOnceAndTheServerRefusesWhatCannotBefallAHero()
		{
			global::PlayerController playerController = ResearchTests.LaunchGame();
			global::Empire empire = (global::Empire)playerController.Empire;
			Unit hero = HeroTests.GenerateHero(playerController);

			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(playerController, new OrderRestoreHero(empire.Index, hero.GUID)));
			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, new OrderInjureHero(empire.Index, hero.GUID)));
			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(playerController, new OrderInjureHero(empire.Index, hero.GUID)));
			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, new OrderRestoreHero(empire.Index, hero.GUID)));
			Assert.True(DepartmentOfEducation.CanAssignHero(hero));
			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(empire.PlayerControllers.Server, new OrderCaptureHero(empire.Index, hero.GUID, empire.Index)));
			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(playerController, new OrderReleasePrisoner(empire.Index, hero.GUID)));
		}

		/// <summary>
		/// The game's hero management names a hero after its profile and its number, and picks a
		/// hero that no empire holds (one sold on the market) out of the pool.
		/// </summary>
		[Fact]
		public void TheHeroManagementNamesHeroesAndPicksThemOutOfThePoolOfHeroesOnSale()
		{
			global::PlayerController playerController = ResearchTests.LaunchGame();
			global::Empire empire = (global::Empire)playerController.Empire;
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			IHeroManagementService heroManagementService = game.Services.GetService<IHeroManagementService>();
			Unit hero = HeroTests.GenerateHero(playerController);
			UnitDesign profile = hero.UnitDesign;

			heroManagementService.AssignNewUserDefinedName(hero);
			Assert.Equal(1, heroManagementService.GenerationNumber);
			Assert.Equal(profile.LocalizedName + " 1", hero.UnitDesign.UserDefinedName);
			Assert.Null(profile.UserDefinedName);

			Unit picked;
			Assert.False(heroManagementService.TryPick(hero.GUID, out picked));
			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, new OrderSelloutTradableHero(empire.Index, hero.GUID)));
			Assert.Equal(game.Turn, heroManagementService.TurnWhenLastRefilled);
			Assert.False(heroManagementService.TryPick(hero.GUID, out picked, new Tags("HeroTestsNoTag")));
			Assert.True(heroManagementService.TryPick(hero.GUID, out picked));
			Assert.Same(hero, picked);
			Assert.False(heroManagementService.TryPick(hero.GUID, out picked));
		}

		/// <summary>
		/// A hero reward's tooltip shows a hero of the profile, built under the empire and not left among its children.
		/// </summary>
		[Fact]
		public void AHeroRewardsTooltipHeroIsNotLeftAmongTheEmpiresChildren()
		{
			global::PlayerController playerController = ResearchTests.LaunchGame();
			global::Empire empire = (global::Empire)playerController.Empire;
			string tooltipClass;
			string tooltipContent;
			object clientData;

			new DroppableReferenceHero { XmlSerializableName = "UnitProfileHero" }.ComputeDroppableTooltipContent(empire, out tooltipClass, out tooltipContent, out clientData);
			Unit hero = Assert.IsType<Unit>(clientData);
			Assert.Equal(10f, hero.GetPropertyValue(SimulationProperties.MaximumHealth));
			Assert.DoesNotContain(hero.SimulationObject, empire.SimulationObject.Children);
		}

		/// <summary>
		/// A hero of the game's hero profile joins the empire's heroes, as one a quest drops does.
		/// </summary>
		private static Unit GenerateHero(global::PlayerController playerController)
		{
			DepartmentOfEducation departmentOfEducation = playerController.Empire.GetAgency<DepartmentOfEducation>();
			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, new OrderGenerateHero(playerController.Empire.Index) { UnitProfileName = "UnitProfileHero" }));
			return Assert.Single(departmentOfEducation.Heroes);
		}
	}
}
