using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Attack state: arranges the formation toward the target, starts attack animations and
/// projectiles, and returns to idle once every attacking pawn finishes or the duration runs out.
/// </summary>
public class WorldBattleUnitState_Attack : WorldBattleUnitState
{
	public WorldBattleUnitState_Attack(WorldBattleUnit battleUnit) : base(battleUnit)
	{
		IGameService service = Services.GetService<IGameService>();
		this.worldPositionningService = service.Game.Services.GetService<IWorldPositionningService>();
		Diagnostics.Assert(this.worldPositionningService != null, "Failed to retrieve the world positionning service.");
		this.positionService = null;
		IViewService service2 = Services.GetService<IViewService>();
		if (service2 != null && service2.CurrentView != null)
		{
			WorldView worldView = service2.CurrentView as WorldView;
			if (worldView != null)
			{
				this.positionService = worldView.CurrentWorldViewTechnique.Services.GetService<IGlobalPositionningService>();
			}
		}
		// Begin and ComputeAltitudeDifference read this service without a null check, so the state
		// needs a current WorldView.
		Diagnostics.Assert(this.positionService != null);
	}

	public float Duration { get; private set; }

	public WorldBattleUnit Target { get; private set; }

	public UnitActionAttackInstruction AttackInstruction { get; private set; }

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		// Expects the target unit and the attack instruction, in that order.
		Diagnostics.Assert(parameters.Length >= 2);
		this.Target = (WorldBattleUnit)parameters[0];
		this.AttackInstruction = (UnitActionAttackInstruction)parameters[1];
		// Fallback timeout in game time; at a speed scale of 2 it becomes 2.5. A scale of zero or
		// below leaves it at 5.
		this.Duration = 5f;
		this.startTime = Game.Time;
		if (this.BattleUnit.SpeedScaleFactor > 0f)
		{
			this.Duration /= this.BattleUnit.SpeedScaleFactor;
		}
		// Blocks new battle events and pawn interruption until Idle turns them back on.
		this.BattleUnit.CheckNewBattleEvents = false;
		this.BattleUnit.PawnsCanBeInterrupted = false;
		this.attackingPawnsCount = 0;
		this.BattleUnit.TargetCurrent = this.Target;
		this.highestUnit = null;
		this.ComputeAltitudeDifference();
		if (this.BattleUnit.TargetCurrent != this.BattleUnit.TargetTheorical)
		{
			this.BattleUnit.SetTarget(this.BattleUnit.TargetCurrent);
		}
		bool flag = this.BattleUnit.Unit.UnitDesign.CheckAgainstTag("BattleSideUnit");
		WorldOrientation orientation = this.worldPositionningService.GetOrientation(this.BattleUnit.WorldPosition, this.Target.WorldPosition);
		bool isRanged = this.AttackInstruction.IsRanged;
		// Same empire means the attack is not hostile, and the pawns invoke instead of striking;
		// mind control flips this.
		bool flag2 = this.Target.Unit.Garrison.Empire == this.BattleUnit.Unit.Garrison.Empire;
		float propertyValue = this.BattleUnit.EncounterUnit.GetPropertyValue(SimulationProperties.MindControlCounter);
		if (propertyValue > 0f)
		{
			flag2 = !flag2;
		}
		// A melee attack, or any attack on an adjacent tile (distance 1 or less), counts as close
		// range.
		bool flag3 = !isRanged;
		int distance = this.worldPositionningService.GetDistance(this.BattleUnit.WorldPosition, this.Target.WorldPosition);
		if (distance <= 1)
		{
			flag3 = true;
		}
		WorldFormation worldFormation;
		// Offense formation only for hostile close-range attacks by units without the side tag;
		// the rest keep the normal formation.
		if (flag2 || (isRanged && !flag3) || flag)
		{
			worldFormation = WorldFormation.GetFormation(orientation, this.BattleUnit.WorldPawns.Length, WorldFormation.WorldFormationType.Normal);
		}
		else
		{
			worldFormation = WorldFormation.GetFormation(orientation, this.BattleUnit.WorldPawns.Length, WorldFormation.WorldFormationType.Offense);
		}
		bool flag4 = this.BattleUnit.EncounterUnit.UnitDuplicatedSimulationObject.Tags.Contains(DownloadableContent16.UnitAbilitySubmersible);
		bool flag5 = flag4 && this.BattleUnit.EncounterUnit.UnitDuplicatedSimulationObject.Tags.Contains(DownloadableContent16.UnitActionAbilitySubmerged);
		// A new formation is applied only when it differs and the unit's CanUpdateFormation value
		// rounds to at least 1.
		if (this.BattleUnit.WorldFormation != worldFormation && Mathf.RoundToInt(this.BattleUnit.EncounterUnit.GetPropertyValue(SimulationProperties.CanUpdateFormation)) > 0)
		{
			this.BattleUnit.WorldFormation = worldFormation;
			this.BattleUnit.Reoriente(this.BattleUnit.WorldFormation, this.worldPositionningService.GetDirection(this.BattleUnit.WorldPosition, this.Target.WorldPosition));
			this.BattleUnit.FillFormationFrontPositions(this.BattleUnit.WorldFormation);
			for (int i = 0; i < this.BattleUnit.WorldPawns.Length; i++)
			{
				if (this.BattleUnit.WorldPawns[i].IsAlive)
				{
					float num = WorldBattleEventWarMove.DefaultDuration;
					if (this.BattleUnit.SpeedScaleFactor > 0f)
					{
						num /= this.BattleUnit.SpeedScaleFactor;
					}
					// Side-attacking units turn each pawn 90 degrees to whichever side of the
					// target direction its current facing is nearer, and tell the animator which
					// side it is.
					if (flag)
					{
						// Facing in orientation steps: the offset is in degrees and each step is
						// 60, so an offset of 90 adds 1 step through integer division.
						float num2 = (int)this.BattleUnit.WorldOrientation + this.BattleUnit.WorldPawns[i].OrientationOffset / 60;
						if (Mathf.Abs(num2 - ((int)orientation + 1.5f)) < Mathf.Abs(num2 - ((int)orientation - 1.5f)))
						{
							this.BattleUnit.WorldPawns[i].OrientationOffset = 90;
							this.BattleUnit.WorldPawns[i].Animator.SetBool("AttackSideLeft", false);
						}
						else
						{
							this.BattleUnit.WorldPawns[i].OrientationOffset = -90;
							this.BattleUnit.WorldPawns[i].Animator.SetBool("AttackSideLeft", true);
						}
					}
					// A submersible unit that is not submerged clears the animator's Sub flag.
					if (flag4 && !flag5 && this.BattleUnit.WorldPawns[i].Animator != null)
					{
						this.BattleUnit.WorldPawns[i].Animator.SetBool("Sub", flag5);
					}
					WorldBattleEventWarMove battleEvent = new WorldBattleEventWarMove(this.BattleUnit.WorldPawns[i], this.BattleUnit.WorldFormation.WorldFormationPositions[this.BattleUnit.WorldPawns[i].FormationIndex], orientation, num, this.BattleUnit.SpeedScaleFactor);
					this.BattleUnit.WorldPawns[i].Enqueue(battleEvent);
				}
			}
		}
		else if (this.BattleUnit.FillFormationFrontPositions(this.BattleUnit.WorldFormation) || flag)
		{
			for (int j = 0; j < this.BattleUnit.WorldPawns.Length; j++)
			{
				if (this.BattleUnit.WorldPawns[j].IsAlive)
				{
					float num3 = WorldBattleEventWarMove.DefaultDuration;
					if (this.BattleUnit.SpeedScaleFactor > 0f)
					{
						num3 /= this.BattleUnit.SpeedScaleFactor;
					}
					if (flag)
					{
						float num4 = (int)this.BattleUnit.WorldOrientation + this.BattleUnit.WorldPawns[j].OrientationOffset / 60;
						if (Mathf.Abs(num4 - ((int)orientation + 1.5f)) < Mathf.Abs(num4 - ((int)orientation - 1.5f)))
						{
							this.BattleUnit.WorldPawns[j].OrientationOffset = 90;
							this.BattleUnit.WorldPawns[j].Animator.SetBool("AttackSideLeft", false);
						}
						else
						{
							this.BattleUnit.WorldPawns[j].OrientationOffset = -90;
							this.BattleUnit.WorldPawns[j].Animator.SetBool("AttackSideLeft", true);
						}
					}
					if (flag4 && !flag5 && this.BattleUnit.WorldPawns[j].Animator != null)
					{
						this.BattleUnit.WorldPawns[j].Animator.SetBool("Sub", flag5);
					}
					WorldBattleEventWarMove battleEvent2 = new WorldBattleEventWarMove(this.BattleUnit.WorldPawns[j], this.BattleUnit.WorldFormation.WorldFormationPositions[this.BattleUnit.WorldPawns[j].FormationIndex], orientation, num3, this.BattleUnit.SpeedScaleFactor);
					this.BattleUnit.WorldPawns[j].Enqueue(battleEvent2);
				}
			}
		}
		// Set after the loops, which read the previous orientation to choose each pawn's side.
		this.BattleUnit.WorldOrientation = orientation;
		List<BattleActionData_Projectile> list = new List<BattleActionData_Projectile>();
		if (isRanged || flag2)
		{
			if (this.AttackInstruction.UnitActionsInstructions != null && this.AttackInstruction.UnitActionsInstructions.Count > 0)
			{
				for (int k = 0; k < this.AttackInstruction.UnitActionsInstructions.Count; k++)
				{
					UnitActionInstruction.UnitActionInstructions unitActionInstructions = this.AttackInstruction.UnitActionsInstructions[k];
					if (unitActionInstructions.BattleAction != null)
					{
						list.AddRange(this.AttackInstruction.UnitActionsInstructions[k].BattleAction.GetData<BattleActionData_Projectile>());
					}
				}
				// Only projectiles valid for the actual range are kept; an empty result is logged,
				// and the attack still goes ahead.
				if (list.Count > 0)
				{
					BattleActionData_Projectile.RangeRestrictionType rangeType = BattleActionData_Projectile.RangeRestrictionType.LongRange;
					if (flag3)
					{
						rangeType = BattleActionData_Projectile.RangeRestrictionType.CloseRange;
					}
					list.RemoveAll((BattleActionData_Projectile match) => !match.IsValidForRangeType(rangeType));
					if (list.Count == 0)
					{
						Diagnostics.LogError(string.Concat(new string[]
						{
							"No valid projectile found for the attack of the unit (",
							this.BattleUnit.Unit.UnitDesign.Name,
							") for the range ",
							rangeType.ToString()
						}));
					}
				}
			}
		}
		for (int l = 0; l < this.BattleUnit.WorldPawns.Length; l++)
		{
			if (this.BattleUnit.WorldPawns[l].IsAlive)
			{
				// Ranged attacks at long range and non-hostile invokes use every living pawn;
				// otherwise only front-row pawns attack.
				if (isRanged && !flag3 || this.BattleUnit.WorldFormation.WorldFormationPositions[this.BattleUnit.WorldPawns[l].FormationIndex].IsFront || flag2)
				{
					WorldPawnAnimatorConstraint.PawnFlags pawnFlags = WorldPawnAnimatorConstraint.PawnFlags.Attack;
					if (flag2)
					{
						pawnFlags = WorldPawnAnimatorConstraint.PawnFlags.Invoke;
						this.BattleUnit.WorldPawns[l].OnRangedAttackStart(list);
					}
					else if (isRanged)
					{
						if (!flag3)
						{
							pawnFlags |= WorldPawnAnimatorConstraint.PawnFlags.Distance;
						}
						this.BattleUnit.WorldPawns[l].OnRangedAttackStart(list);
					}
					float delay = UnityEngine.Random.Range(0f, 0.2f);
					WorldBattleEventPawnFlags battleEvent3 = new WorldBattleEventPawnFlags(this.BattleUnit.WorldPawns[l], pawnFlags, delay);
					this.BattleUnit.WorldPawns[l].Enqueue(battleEvent3);
					// Each attacking pawn is counted and subscribed; the state ends when the count
					// reaches zero.
					this.attackingPawnsCount++;
					this.BattleUnit.WorldPawns[l].ActionsFinished += this.WorldBattlePawn_ActionsFinished;
				}
				else
				{
					// Pawns not attacking take a reserve pose and are not counted.
					WorldBattleEventPawnFlags battleEvent4 = new WorldBattleEventPawnFlags(this.BattleUnit.WorldPawns[l], WorldPawnAnimatorConstraint.PawnFlags.Reserve | WorldPawnAnimatorConstraint.PawnFlags.AirDefense, 0f);
					this.BattleUnit.WorldPawns[l].Enqueue(battleEvent4);
				}
			}
		}
	}

	public override void End(bool abort)
	{
		base.End(abort);
		if (this.highestUnit != null)
		{
			// Withdraws the altitude bonus granted in ComputeAltitudeDifference.
			this.highestUnit.AlterationController.NotifyEvent(Alteration_UnitStatChange.EventAltitude, new object[]
			{
				false
			});
			this.highestUnit = null;
		}
		// An aborted attack skips OnAttackEnd.
		if (abort)
		{
			return;
		}
		this.BattleUnit.OnAttackEnd();
	}

	public override void Run()
	{
		base.Run();
		double time = Game.Time;
		double num = time - this.startTime;
		// Timeout path: unsubscribe the living pawns that have not finished yet, then go to idle.
		if (num >= (double)this.Duration)
		{
			for (int i = 0; i < this.BattleUnit.WorldPawns.Length; i++)
			{
				if (this.BattleUnit.WorldPawns[i].IsAlive)
				{
					this.BattleUnit.WorldPawns[i].ActionsFinished -= this.WorldBattlePawn_ActionsFinished;
				}
			}
			this.BattleUnit.PostStateChange(typeof(WorldBattleUnitState_Idle), new object[0]);
		}
	}

	/// <summary>
	/// Gives the higher of attacker and target the height difference as a positive number; with
	/// equal altitudes nobody is notified and highestUnit stays null.
	/// </summary>
	private void ComputeAltitudeDifference()
	{
		Vector3 absoluteWorldPosition2D = this.positionService.GetAbsoluteWorldPosition2D(this.BattleUnit.WorldPosition);
		Vector3 absoluteWorldPosition2D2 = this.positionService.GetAbsoluteWorldPosition2D(this.Target.WorldPosition);
		float altitudeFromAbsoluteWorldPosition = this.positionService.GetAltitudeFromAbsoluteWorldPosition(absoluteWorldPosition2D);
		float altitudeFromAbsoluteWorldPosition2 = this.positionService.GetAltitudeFromAbsoluteWorldPosition(absoluteWorldPosition2D2);
		float num = altitudeFromAbsoluteWorldPosition - altitudeFromAbsoluteWorldPosition2;
		if (num != 0f)
		{
			if (num > 0f)
			{
				this.highestUnit = this.BattleUnit;
			}
			else
			{
				num = -num;
				this.highestUnit = this.Target;
			}
			this.highestUnit.AlterationController.NotifyEvent(Alteration_UnitStatChange.EventAltitude, new object[]
			{
				true,
				num
			});
		}
	}

	private void WorldBattlePawn_ActionsFinished(object sender, WorldBattlePawnActionsFinishedEventArgs args)
	{
		this.attackingPawnsCount--;
		args.BattlePawn.ActionsFinished -= this.WorldBattlePawn_ActionsFinished;
		// Less than or equal, so an extra callback cannot keep the state running.
		if (this.attackingPawnsCount <= 0)
		{
			this.BattleUnit.PostStateChange(typeof(WorldBattleUnitState_Idle), new object[0]);
		}
	}

	private double startTime;

	private int attackingPawnsCount;

	private IWorldPositionningService worldPositionningService;

	private IGlobalPositionningService positionService;

	private WorldBattleUnit highestUnit;
}
