/*
 * Decides whether a land army carrying a unit with the resettle ability may settle the region at
 * its current position. CanExecute accepts no parameters and searches the army's units for the
 * ability. If a unit has it, CanExecute asks DepartmentOfTheInterior whether colonizing at that
 * position is possible. Every failure path adds exactly one flag before returning false.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using System.Collections.Generic;
using UnityEngine;

  [ArmyActionResettleWorldPlacementCursor]
  public class ArmyAction_Resettle : ArmyAction
  {
    public override bool CanExecute(Army army, ref List<StaticString> failureFlags, params object[] parameters)
    {
			if (!base.CanExecute(army, ref failureFlags, parameters))
			{
				return false;
			}
      if (army.IsNaval)
      {
        failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
        return false;
      }
      if (parameters != null && parameters.Length > 0)
      {
        failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
        return false;
      }
      bool hasResettleUnit = false;
      foreach (Unit unit in army.Units)
      {
        // One unit with the ability is enough, so the loop stops at the first.
        if (unit.CheckUnitAbility(UnitAbility.ReadonlyResettle, -1))
        {
          hasResettleUnit = true;
          break;
        }
      }
      if (hasResettleUnit)
      {
        DepartmentOfTheInterior departmentOfTheInterior = army.Empire.GetAgency<DepartmentOfTheInterior>();
        if (departmentOfTheInterior != null)
        {
          if (departmentOfTheInterior.CanColonizeRegion(army.WorldPosition, this, true))
          {
            // The battle check runs only after colonization is accepted, so an army in battle on
            // an invalid tile reports the terrain or region reason instead.
            if (army.IsInEncounter)
            {
              failureFlags.Add(ArmyAction.NoCanDoWhileLockedInBattle);
              return false;
            }
            return true;
          }
          else
          {
            // If the terrain is not constructible, that reason is reported. Any other refusal is
            // reported as the region already being colonized.
            if (!departmentOfTheInterior.CanConstructAtWorldPosition(army.WorldPosition, army.Empire.Index))
            {
              failureFlags.Add(ArmyAction_Colonization.TerrainNotConstructible);
            }
            else
            {
              failureFlags.Add(ArmyAction_Colonization.RegionAlreadyColonized);
            }
            return false;
          }
        }
        else
        {
          failureFlags.Add(ArmyAction.NoCanDoWhileSystemError);
          return false;
        }
      }
      // Reached only when no unit has the resettle ability.
      failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
      return false;
    }

  }
