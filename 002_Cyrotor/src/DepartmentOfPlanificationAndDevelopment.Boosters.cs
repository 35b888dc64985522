using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

/// <summary>
/// The processor of the order that activates a booster for the empire: one from the vault, one
/// bought with its instant costs (a luxury's, a strategic resource's), or one granted free (a
/// quest, a facility); and the boosters an army's action buys for a city it stands by (the city's
/// owner, perhaps a friend, gets them).
/// </summary>
[OrderProcessor(typeof(OrderBuyoutAndActivateBooster), "BuyoutAndActivateBooster")]
[OrderProcessor(typeof(OrderBuyoutAndActivateBoosterThroughArmy), "BuyoutAndActivateBoosterThroughArmy")]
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

	/// <summary>
	/// An army of the empire, not in a battle nor cooling down, with the action's points, buys
	/// boosters of the database whose prerequisites the empire meets and whose instant costs it
	/// can pay, for a city of the target empire; the server gives the boosters their GUID.
	/// </summary>
	private bool BuyoutAndActivateBoosterThroughArmyPreprocessor(OrderBuyoutAndActivateBoosterThroughArmy order)
	{
		Army army = base.Empire.GetAgency<DepartmentOfDefense>().GetArmy(order.ArmyGUID);
		City city = this.GetBoosterContext(order.TargetGUID) as City;
		if (army == null || army.IsInEncounter || city == null || city.Empire == null || city.Empire.Index != order.TargetEmpireIndex)
		{
			Diagnostics.LogError("Order preprocessing failed because the army or the city is not valid.");
			return false;
		}
		IGameService gameService = Services.GetService<IGameService>();
		global::Game game = (gameService != null) ? (gameService.Game as global::Game) : null;
		ICooldownManagementService cooldownManagementService = (game != null) ? game.Services.GetService<ICooldownManagementService>() : null;
		Cooldown cooldown;
		if (cooldownManagementService != null && cooldownManagementService.TryGetCooldown(army.GUID, out cooldown) && cooldown.TurnWhenStarted + cooldown.Duration - game.Turn > 0f)
		{
			Diagnostics.LogError("Order preprocessing failed because the army's cooldown is in progress.");
			return false;
		}
		if (order.NumberOfActionPointsToSpend > 0f && army.GetPropertyValue(SimulationProperties.MaximumNumberOfActionPoints) - army.GetPropertyValue(SimulationProperties.ActionPointsSpent) < order.NumberOfActionPointsToSpend)
		{
			Diagnostics.LogError("Order preprocessing failed because the army has not enough action points left.");
			return false;
		}
		DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		for (int index = 0; index < order.BoosterDeclarations.Length; index++)
		{
			BoosterDefinition boosterDefinition = DepartmentOfPlanificationAndDevelopment.GetBoosterDefinition(order.BoosterDeclarations[index].BoosterDefinitionName);
			if (boosterDefinition == null || !DepartmentOfTheTreasury.CheckConstructiblePrerequisites(base.Empire, boosterDefinition, ConstructionFlags.Prerequisite) || !departmentOfTheTreasury.CheckConstructibleInstantCosts(base.Empire, boosterDefinition))
			{
				Diagnostics.LogError("Order preprocessing failed because the booster '{0}' cannot be bought.", order.BoosterDeclarations[index].BoosterDefinitionName);
				return false;
			}
		}
		IGameEntityRepositoryService gameEntityRepositoryService = (game != null) ? game.Services.GetService<IGameEntityRepositoryService>() : null;
		if (gameEntityRepositoryService == null)
		{
			return false;
		}
		// One GUID is reserved for each booster; the repository hands them out in a row, so the
		// order carries the first.
		order.BoosterGameEntityGUID = (ulong)gameEntityRepositoryService.GenerateGUID();
		for (int index = 1; index < order.BoosterDeclarations.Length; index++)
		{
			gameEntityRepositoryService.GenerateGUID();
		}
		return true;
	}

	/// <summary>
	/// The army spends the action's points and starts its cooldown; the empire pays the boosters,
	/// which start on the city for its owner (the first takes the order's GUID, the next ones the
	/// GUIDs that follow it).
	/// </summary>
	private IEnumerator BuyoutAndActivateBoosterThroughArmyProcessor(OrderBuyoutAndActivateBoosterThroughArmy order)
	{
		Army army = base.Empire.GetAgency<DepartmentOfDefense>().GetArmy(order.ArmyGUID);
		City city = this.GetBoosterContext(order.TargetGUID) as City;
		if (army == null || city == null || city.Empire == null)
		{
			yield break;
		}
		if (order.NumberOfActionPointsToSpend > 0f)
		{
			ArmyAction.SpendSomeNumberOfActionPoints(army, order.NumberOfActionPointsToSpend);
		}
		IGameService gameService = Services.GetService<IGameService>();
		global::Game game = (gameService != null) ? (gameService.Game as global::Game) : null;
		ICooldownManagementService cooldownManagementService = (game != null) ? game.Services.GetService<ICooldownManagementService>() : null;
		if (order.ArmyActionCooldownDuration > 0f && cooldownManagementService != null)
		{
			cooldownManagementService.AddCooldown(army.GUID, order.ArmyActionCooldownDuration);
		}
		DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		DepartmentOfPlanificationAndDevelopment ownerDepartment = city.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
		for (int index = 0; index < order.BoosterDeclarations.Length; index++)
		{
			BoosterDefinition boosterDefinition = DepartmentOfPlanificationAndDevelopment.GetBoosterDefinition(order.BoosterDeclarations[index].BoosterDefinitionName);
			if (boosterDefinition == null)
			{
				continue;
			}
			ConstructionResourceStock[] costs;
			departmentOfTheTreasury.GetInstantConstructionResourceCostForBuyout(base.Empire, boosterDefinition, out costs);
			for (int costIndex = 0; costIndex < costs.Length; costIndex++)
			{
				departmentOfTheTreasury.TryTransferResources(base.Empire.SimulationObject, costs[costIndex].PropertyName, -costs[costIndex].Stock);
			}
			int duration = DepartmentOfPlanificationAndDevelopment.GetBoosterDurationWithBonus(city.Empire, city.SimulationObject, boosterDefinition);
			ownerDepartment.AddBooster(new Booster((GameEntityGUID)(order.BoosterGameEntityGUID + (ulong)index), boosterDefinition, city, base.Empire.Index, duration), (game != null) ? game.Turn : 0);
		}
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
