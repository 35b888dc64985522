/*
 * Updates a unit's world view as it moves, appears, dies and acts: movement sends alteration
 * events before the base position update, Ignite lets each pawn appear after base setup, and
 * BeginAutoKillDelayPeriod strips interface constraints, fades the pawns out and hands final
 * removal to a WorldUnitAutoKillAfterDelay component.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class WorldUnit : BaseWorldUnit<WorldPawn>
{
		public WorldUnit()
		{
		}
		public void OnWorldPositionChange(WorldPosition worldPosition, Vector3 difference, double estimatedTimeOfArrival)
		{
			if (base.AlterationController != null)
			{
				// The move start is sent only for a future arrival, with the remaining time; an
				// arrival at 12.5 with Game.Time at 10 passes 2.5.
				if (estimatedTimeOfArrival > (double)Game.Time)
				{
					base.AlterationController.NotifyEvent(Alteration.Events.AlterationUnitMove, new object[]
					{
						global::Alteration_UnitMove.Action.Start,
						estimatedTimeOfArrival - (double)Game.Time
					});
				}
				if (this.WorldPawns != null)
				{
					for (int i = 0; i < this.WorldPawns.Length; i++)
					{
						this.WorldPawns[i].AlterationController.NotifyEvent(Alteration.Events.BattleEnd, new object[0]);
					}
				}
				base.AlterationController.NotifyEvent(Alteration.Events.UnitPositionChanged, new object[0]);
			}
			// Runs whether or not an alteration controller exists.
			base.OnWorldPositionChange(worldPosition, difference);
		}
		public override IEnumerator Ignite(Unit unit, Cyrotor.Unity.Framework.IServiceProvider serviceProvider)
		{
			yield return base.Ignite(unit, serviceProvider);
			if (this.WorldPawns != null)
			{
				for (int i = 0; i < this.WorldPawns.Length; i++)
				{
					this.WorldPawns[i].AppearUponCreation(1f);
				}
			}
		}
		public void BeginAutoKillDelayPeriod()
		{
			// Constraint components are removed immediately, before the pawns start disappearing.
			WorldUnitInterfaceConstraint[] componentsInChildren = base.GetComponentsInChildren<WorldUnitInterfaceConstraint>();
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				WorldUnitInterfaceConstraint original = componentsInChildren[i];
				UnityEngine.Object.DestroyImmediate(original);
			}
			if (this.WorldPawns != null)
			{
				for (int j = 0; j < this.WorldPawns.Length; j++)
				{
					this.WorldPawns[j].DisappearUponKill(1f);
				}
			}
			// The assert guards against calling this twice; the added component releases and
			// destroys this unit about one second later.
			global::Cyrotor.Diagnostics.Assert(base.gameObject.GetComponent<WorldUnitAutoKillAfterDelay>() == null);
			WorldUnitAutoKillAfterDelay worldUnitAutoKillAfterDelay = base.gameObject.AddComponent<WorldUnitAutoKillAfterDelay>();
			worldUnitAutoKillAfterDelay.SetWorldUnit(this, 1f);
		}
		public void OnArmyAction(ArmyAction armyAction)
		{
			if (this.WorldPawns != null)
			{
				for (int i = 0; i < this.WorldPawns.Length; i++)
				{
					if (this.WorldPawns[i] != null)
					{
						this.WorldPawns[i].OnArmyAction(armyAction);
						// Only the first non-null pawn receives the action.
						break;
					}
				}
			}
		}
}
