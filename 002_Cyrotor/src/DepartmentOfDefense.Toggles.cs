using System.Collections;
using Cyrotor;

/// <summary>
/// The department of defense's processors of the army toggles that switch an army's standing
/// action on or off (guard, auto-exploration, privateers).
/// </summary>
public partial class DepartmentOfDefense
{
	/// <summary>
	/// Only an army of the empire that is not locked in a battle may start or stop guarding.
	/// </summary>
	private bool ToggleGuardPreprocessor(OrderToggleGuard order)
	{
		return this.CanToggle(order.ArmyGuid);
	}

	private IEnumerator ToggleGuardProcessor(OrderToggleGuard order)
	{
		Army army = this.GetArmy(order.ArmyGuid);
		if (army != null)
		{
			army.IsGuarding = order.ToggleState;
			this.OnArmyActionStateChange();
		}
		yield break;
	}

	private bool ToggleAutoExplorePreprocessor(OrderToggleAutoExplore order)
	{
		return this.CanToggle(order.ArmyGuid);
	}

	private IEnumerator ToggleAutoExploreProcessor(OrderToggleAutoExplore order)
	{
		Army army = this.GetArmy(order.ArmyGuid);
		if (army != null)
		{
			army.IsAutoExploring = order.ToggleState;
			this.OnArmyActionStateChange();
		}
		yield break;
	}

	/// <summary>
	/// Turning into privateers also spends the action points the order carries (those of the
	/// action), which the army must have.
	/// </summary>
	private bool TogglePrivateersPreprocessor(OrderTogglePrivateers order)
	{
		if (!this.CanToggle(order.ArmyGuid))
		{
			return false;
		}
		Army army = this.GetArmy(order.ArmyGuid);
		if (order.ToggleState && order.NumberOfActionPointsToSpend > 0f && army.GetPropertyValue(SimulationProperties.MaximumNumberOfActionPoints) - army.GetPropertyValue(SimulationProperties.ActionPointsSpent) < order.NumberOfActionPointsToSpend)
		{
			Diagnostics.LogError("Order preprocessing failed because the army has not enough action points left.");
			return false;
		}
		return true;
	}

	private IEnumerator TogglePrivateersProcessor(OrderTogglePrivateers order)
	{
		Army army = this.GetArmy(order.ArmyGuid);
		if (army == null)
		{
			yield break;
		}
		if (order.ToggleState && order.NumberOfActionPointsToSpend > 0f)
		{
			ArmyAction.SpendSomeNumberOfActionPoints(army, order.NumberOfActionPointsToSpend);
		}
		this.TogglePrivateers(army, order.ToggleState);
		this.OnArmyActionStateChange();
	}

	private bool CanToggle(GameEntityGUID armyGuid)
	{
		Army army = this.GetArmy(armyGuid);
		if (army == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the army is not one of the empire's.");
			return false;
		}
		if (army.IsInEncounter)
		{
			Diagnostics.LogError("Order preprocessing failed because the army is locked in a battle.");
			return false;
		}
		return true;
	}
}
