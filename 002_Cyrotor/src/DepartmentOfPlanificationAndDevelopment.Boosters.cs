using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

/// <summary>
/// The processor of the order that activates a booster for the empire: one from the vault, one
/// bought with its instant costs (a luxury's, a strategic resource's), or one granted free (a
/// quest, a facility).
/// </summary>
[OrderProcessor(typeof(OrderBuyoutAndActivateBooster), "BuyoutAndActivateBooster")]
public partial class DepartmentOfPlanificationAndDevelopment
{
	/// <summary>
	/// A booster of the database for an empire its prerequisites allow, on the empire or on one
	/// of the game's entities; from the vault it must be there, else (unless free) its instant
	/// costs must be affordable. A new booster gets its GUID from the server.
	/// </summary>
	private bool BuyoutAndActivateBoosterPreprocessor(OrderBuyoutAndActivateBooster order)
	{
		BoosterDefinition boosterDefinition = DepartmentOfPlanificationAndDevelopment.GetBoosterDefinition(order.BoosterDefinitionName);
		if (boosterDefinition == null || this.GetBoosterContext(order.TargetGUID) == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the booster '{0}' or its target is unknown.", order.BoosterDefinitionName);
			return false;
		}
		if (!DepartmentOfTheTreasury.CheckConstructiblePrerequisites(base.Empire, boosterDefinition, ConstructionFlags.Prerequisite))
		{
			Diagnostics.LogError("Order preprocessing failed because the prerequisites of the booster '{0}' do not hold.", order.BoosterDefinitionName);
			return false;
		}
		if (order.BoosterGameEntityGUID != 0UL)
		{
			DepartmentOfEducation departmentOfEducation = base.Empire.GetAgency<DepartmentOfEducation>();
			if (departmentOfEducation == null || departmentOfEducation.FirstOrDefault((GameEntityGUID)order.BoosterGameEntityGUID) == null)
			{
				Diagnostics.LogError("Order preprocessing failed because the booster is not in the vault.");
				return false;
			}
			return true;
		}
		if (!order.IgnoreCost && !base.Empire.GetAgency<DepartmentOfTheTreasury>().CheckConstructibleInstantCosts(base.Empire, boosterDefinition))
		{
			Diagnostics.LogError("Order preprocessing failed because the empire cannot pay the booster '{0}'.", order.BoosterDefinitionName);
			return false;
		}
		IGameService gameService = Services.GetService<IGameService>();
		IGameEntityRepositoryService gameEntityRepositoryService = (gameService != null && gameService.Game != null) ? gameService.Game.Services.GetService<IGameEntityRepositoryService>() : null;
		if (gameEntityRepositoryService == null)
		{
			Diagnostics.LogError("Order preprocessing failed because there is no game entity repository to give the booster a GUID.");
			return false;
		}
		order.BoosterGameEntityGUID = (ulong)gameEntityRepositoryService.GenerateGUID();
		return true;
	}

	/// <summary>
	/// The vault's booster is used up, or the instant costs are paid (unless free); the booster
	/// starts on its target for its duration with the empire's bonus.
	/// </summary>
	private IEnumerator BuyoutAndActivateBoosterProcessor(OrderBuyoutAndActivateBooster order)
	{
		BoosterDefinition boosterDefinition = DepartmentOfPlanificationAndDevelopment.GetBoosterDefinition(order.BoosterDefinitionName);
		SimulationObjectWrapper context = this.GetBoosterContext(order.TargetGUID);
		if (boosterDefinition == null || context == null)
		{
			yield break;
		}
		DepartmentOfEducation departmentOfEducation = base.Empire.GetAgency<DepartmentOfEducation>();
		if (!departmentOfEducation.RemoveVaultItem((GameEntityGUID)order.BoosterGameEntityGUID) && !order.IgnoreCost)
		{
			DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
			ConstructionResourceStock[] costs;
			departmentOfTheTreasury.GetInstantConstructionResourceCostForBuyout(base.Empire, boosterDefinition, out costs);
			for (int index = 0; index < costs.Length; index++)
			{
				if (!departmentOfTheTreasury.TryTransferResources(base.Empire.SimulationObject, costs[index].PropertyName, -costs[index].Stock))
				{
					Diagnostics.LogError("The cost of the booster '{0}' in '{1}' could not be paid.", order.BoosterDefinitionName, costs[index].PropertyName);
				}
			}
		}
		IGameService gameService = Services.GetService<IGameService>();
		global::Game game = (gameService != null) ? (gameService.Game as global::Game) : null;
		int duration = DepartmentOfPlanificationAndDevelopment.GetBoosterDurationWithBonus(base.Empire, context.SimulationObject, boosterDefinition);
		this.AddBooster(new Booster((GameEntityGUID)order.BoosterGameEntityGUID, boosterDefinition, context, base.Empire.Index, duration), (game != null) ? game.Turn : 0);
	}

	private static BoosterDefinition GetBoosterDefinition(StaticString name)
	{
		IDatabase<BoosterDefinition> database = Databases.GetDatabase<BoosterDefinition>(false);
		BoosterDefinition boosterDefinition;
		return (database != null && !StaticString.IsNullOrEmpty(name) && database.TryGetValue(name, out boosterDefinition)) ? boosterDefinition : null;
	}

	/// <summary>
	/// The empire itself (target 0), or the game's entity the booster goes on.
	/// </summary>
	private SimulationObjectWrapper GetBoosterContext(ulong targetGUID)
	{
		if (targetGUID == 0UL)
		{
			return base.Empire;
		}
		IGameService gameService = Services.GetService<IGameService>();
		IGameEntityRepositoryService gameEntityRepositoryService = (gameService != null && gameService.Game != null) ? gameService.Game.Services.GetService<IGameEntityRepositoryService>() : null;
		IGameEntity gameEntity;
		if (gameEntityRepositoryService == null || !gameEntityRepositoryService.TryGetValue((GameEntityGUID)targetGUID, out gameEntity))
		{
			return null;
		}
		return gameEntity as SimulationObjectWrapper;
	}
}
