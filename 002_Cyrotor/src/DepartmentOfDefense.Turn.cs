using System.Collections;

/// <summary>
/// The department of defense's turn: as each turn begins, the units of the empire's armies and of
/// its cities get back their whole movement and the action points they spent (so an army on its
/// way walks the next leg of its path, after the department of transportation's pass); at the
/// turn's end, the units of the armies that stand where the empire's units heal regain health.
/// </summary>
public partial class DepartmentOfDefense
{
	private IEnumerator GameClientState_Turn_Begin_RefillMovementAndActionPoints(string context, string name)
	{
		for (int index = 0; index < this.armies.Count; index++)
		{
			DepartmentOfDefense.RefillMovementAndActionPoints(this.armies[index]);
		}
		DepartmentOfTheInterior departmentOfTheInterior = base.Empire.GetAgency<DepartmentOfTheInterior>();
		for (int index = 0; departmentOfTheInterior != null && index < departmentOfTheInterior.Cities.Count; index++)
		{
			DepartmentOfDefense.RefillMovementAndActionPoints(departmentOfTheInterior.Cities[index]);
		}
		yield break;
	}

	private IEnumerator GameClientState_Turn_End_UnitHealthPerTurnGain(string context, string name)
	{
		float regenModifier = base.Empire.GetPropertyValue(SimulationProperties.InOwnedRegionUnitRegenModifier);
		foreach (Army army in this.armies.ToArray())
		{
			if (army.IsInEncounter || !this.CanBeHealedAtWorldPosition(army.WorldPosition))
			{
				continue;
			}
			foreach (Unit unit in army.Units)
			{
				DepartmentOfDefense.RegenUnit(unit, regenModifier);
			}
			army.Refresh(false);
		}
		yield break;
	}

	private static void RefillMovementAndActionPoints(Garrison garrison)
	{
		foreach (Unit unit in garrison.Units)
		{
			unit.SetPropertyBaseValue(SimulationProperties.MovementRatio, 1f);
			unit.SetPropertyBaseValue(SimulationProperties.ActionPointsSpent, 0f);
		}
		garrison.Refresh(false);
	}
}
