using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The department of transportation's processor of the order that teleports an army (into one of
/// the empire's cities).
/// </summary>
[OrderProcessor(typeof(OrderTeleportArmy), "TeleportArmy")]
public partial class DepartmentOfTransportation
{
	/// <summary>
	/// An army of the empire, not in a battle nor cooling down from the action, with the action
	/// points the action costs, to a valid tile that holds no army.
	/// </summary>
	private bool TeleportArmyPreprocessor(OrderTeleportArmy order)
	{
		DepartmentOfDefense departmentOfDefense = base.Empire.GetAgency<DepartmentOfDefense>();
		Army army = (departmentOfDefense != null) ? departmentOfDefense.GetArmy(order.ArmyGuid) : null;
		if (army == null || army.IsInEncounter)
		{
			Diagnostics.LogError("Order preprocessing failed because the army is not one of the empire's or is locked in a battle.");
			return false;
		}
		IGameService gameService = Services.GetService<IGameService>();
		IWorldPositionningService worldPositionningService = (gameService != null && gameService.Game != null) ? gameService.Game.Services.GetService<IWorldPositionningService>() : null;
		if (!order.Destination.IsValid || (worldPositionningService != null && worldPositionningService.GetArmyAtPosition(order.Destination) != null))
		{
			Diagnostics.LogError("Order preprocessing failed because the destination is not a free tile.");
			return false;
		}
		ICooldownManagementService cooldownManagementService = (gameService != null && gameService.Game != null) ? gameService.Game.Services.GetService<ICooldownManagementService>() : null;
		Cooldown cooldown;
		global::Game game = (gameService != null) ? (gameService.Game as global::Game) : null;
		if (cooldownManagementService != null && game != null && cooldownManagementService.TryGetCooldown(army.GUID, out cooldown) && cooldown.TurnWhenStarted + cooldown.Duration - game.Turn > 0f)
		{
			Diagnostics.LogError("Order preprocessing failed because the army's cooldown is in progress.");
			return false;
		}
		if (order.NumberOfActionPointsToSpend > 0f && army.GetPropertyValue(SimulationProperties.MaximumNumberOfActionPoints) - army.GetPropertyValue(SimulationProperties.ActionPointsSpent) < order.NumberOfActionPointsToSpend)
		{
			Diagnostics.LogError("Order preprocessing failed because the army has not enough action points left.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// The army spends the action's points, starts its cooldown, drops its journey and stands on
	/// the destination.
	/// </summary>
	private IEnumerator TeleportArmyProcessor(OrderTeleportArmy order)
	{
		DepartmentOfDefense departmentOfDefense = base.Empire.GetAgency<DepartmentOfDefense>();
		Army army = (departmentOfDefense != null) ? departmentOfDefense.GetArmy(order.ArmyGuid) : null;
		if (army == null)
		{
			yield break;
		}
		if (order.NumberOfActionPointsToSpend > 0f)
		{
			ArmyAction.SpendSomeNumberOfActionPoints(army, order.NumberOfActionPointsToSpend);
		}
		IGameService gameService = Services.GetService<IGameService>();
		ICooldownManagementService cooldownManagementService = (gameService != null && gameService.Game != null) ? gameService.Game.Services.GetService<ICooldownManagementService>() : null;
		if (order.ArmyActionCooldownDuration > 0f && cooldownManagementService != null)
		{
			cooldownManagementService.AddCooldown(army.GUID, order.ArmyActionCooldownDuration);
		}
		this.RemoveGoToInstruction(army.GUID, true);
		army.SetWorldPositionAndTeleport(order.Destination);
	}
}
