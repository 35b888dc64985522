/*
 * Plays one attack by a battle unit against a target in the battle view. Begin reads the target
 * and the attack instruction, and marks the higher of the two units for an altitude alteration. It
 * then chooses and applies a formation, gathers the projectiles valid for the range, and queues
 * animation events on each living pawn. Acting pawns are counted and subscribed to
 * ActionsFinished; the state returns to Idle when that count reaches zero or when Run sees the
 * scaled duration elapse, whichever comes first. End clears the altitude alteration and, unless
 * aborted, calls OnAttackEnd on the unit.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WorldBattleUnitState_Attack : WorldBattleUnitState
{
	/// <summary>
	/// Both services are fetched once per state instance; the global positionning service is only
	/// found when the current view is a WorldView, and ComputeAltitudeDifference relies on it.
	/// </summary>
	public WorldBattleUnitState_Attack(WorldBattleUnit battleUnit) : base(battleUnit)
	{
		IGameService gameService = Services.GetService<IGameService>();
		this.worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		Diagnostics.Assert(this.worldPositionningService != null, "Failed to retrieve the world positionning service.");
		this.positionService = null;
		IViewService viewService = Services.GetService<IViewService>();
		if (viewService != null && viewService.CurrentView != null)
		{
			WorldView worldView = viewService.CurrentView as WorldView;
			if (worldView != null)
			{
				this.positionService = worldView.CurrentWorldViewTechnique.Services.GetService<IGlobalPositionningService>();
			}
		}
		Diagnostics.Assert(this.positionService != null);
	}

	/// <summary>
	/// Time limit for the state, in Game.Time units, after which Run forces a return to Idle.
	/// </summary>
	public float Duration { get; private set; }

	public WorldBattleUnit Target { get; private set; }

	public UnitActionAttackInstruction AttackInstruction { get; private set; }

	/// <summary>
	/// Expects parameters[0] to be the target WorldBattleUnit and parameters[1] the
	/// UnitActionAttackInstruction; any further entries are ignored.
	/// </summary>
	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		Diagnostics.Assert(parameters.Length >= 2);
		this.Target = (WorldBattleUnit)parameters[0];
		this.AttackInstruction = (UnitActionAttackInstruction)parameters[1];
		// A base of 5 is divided by a positive speed factor, e.g. a factor of 2 gives 2.5; a
		// factor of zero or less leaves 5.
		this.Duration = 5f;
		this.startTime = Game.Time;
		if (this.BattleUnit.SpeedScaleFactor > 0f)
		{
			this.Duration /= this.BattleUnit.SpeedScaleFactor;
		}
		// While attacking, the unit takes no new battle events and its pawns cannot be
		// interrupted; the Idle state turns both back on.
		this.BattleUnit.CheckNewBattleEvents = false;
		this.BattleUnit.PawnsCanBeInterrupted = false;
		this.attackingPawnsCount = 0;
		this.BattleUnit.TargetCurrent = this.Target;
		this.highestUnit = null;
		// Must run after Target is set, since it reads the target's position.
		this.ComputeAltitudeDifference();
		if (this.BattleUnit.TargetCurrent != this.BattleUnit.TargetTheorical)
		{
			this.BattleUnit.SetTarget(this.BattleUnit.TargetCurrent);
		}
		bool isBattleSideUnit = this.BattleUnit.Unit.UnitDesign.CheckAgainstTag("BattleSideUnit");
		WorldOrientation orientation = this.worldPositionningService.GetOrientation(this.BattleUnit.WorldPosition, this.Target.WorldPosition);
		bool isRanged = this.AttackInstruction.IsRanged;
		// A positive MindControlCounter on the attacking unit inverts the friendliness test, so
		// allies are treated as enemies and enemies as allies.
		bool isFriendlyTarget = this.Target.Unit.Garrison.Empire == this.BattleUnit.Unit.Garrison.Empire;
		float mindControlCounter = this.BattleUnit.EncounterUnit.GetPropertyValue(SimulationProperties.MindControlCounter);
		if (mindControlCounter > 0f)
		{
			isFriendlyTarget = !isFriendlyTarget;
		}
		// Melee attacks are always close range, and a ranged attack also counts as close range
		// when the target is at distance 1 or less.
		bool isCloseRange = !isRanged;
		int distance = this.worldPositionningService.GetDistance(this.BattleUnit.WorldPosition, this.Target.WorldPosition);
		if (distance <= 1)
		{
			isCloseRange = true;
		}
		WorldFormation worldFormation;
		// The Normal formation is used for friendly targets, ranged attacks at distance, or side
		// units; every other case uses the Offense formation.
		if (isFriendlyTarget || (isRanged && !isCloseRange) || isBattleSideUnit)
		{
			worldFormation = WorldFormation.GetFormation(orientation, this.BattleUnit.WorldPawns.Length, WorldFormation.WorldFormationType.Normal);
		}
		else
		{
			worldFormation = WorldFormation.GetFormation(orientation, this.BattleUnit.WorldPawns.Length, WorldFormation.WorldFormationType.Offense);
		}
		bool isSubmersible = this.BattleUnit.EncounterUnit.UnitDuplicatedSimulationObject.Tags.Contains(DownloadableContent16.UnitAbilitySubmersible);
		bool isSubmerged = isSubmersible && this.BattleUnit.EncounterUnit.UnitDuplicatedSimulationObject.Tags.Contains(DownloadableContent16.UnitActionAbilitySubmerged);
		// The formation is replaced only when it differs and CanUpdateFormation rounds to a
		// positive value; otherwise the current one is kept, and pawns are moved only if
		// FillFormationFrontPositions returns true or the unit is a side unit.
		if (this.BattleUnit.WorldFormation != worldFormation && Mathf.RoundToInt(this.BattleUnit.EncounterUnit.GetPropertyValue(SimulationProperties.CanUpdateFormation)) > 0)
		{
			this.BattleUnit.WorldFormation = worldFormation;
			this.BattleUnit.Reoriente(this.BattleUnit.WorldFormation, this.worldPositionningService.GetDirection(this.BattleUnit.WorldPosition, this.Target.WorldPosition));
			this.BattleUnit.FillFormationFrontPositions(this.BattleUnit.WorldFormation);
			for (int i = 0; i < this.BattleUnit.WorldPawns.Length; i++)
			{
				if (this.BattleUnit.WorldPawns[i].IsAlive)
				{
					float moveDuration = WorldBattleEventWarMove.DefaultDuration;
					if (this.BattleUnit.SpeedScaleFactor > 0f)
					{
						moveDuration /= this.BattleUnit.SpeedScaleFactor;
					}
					if (isBattleSideUnit)
					{
						// Picks the side a side unit's pawn attacks from by comparing its facing,
						// in 60-degree steps, with the target orientation plus or minus 1.5 steps;
						// e.g. facing 2 with target orientation 2 is 1.5 from both, so the tie
						// takes the else branch: offset -90 and AttackSideLeft true.
						float facingSteps = (int)this.BattleUnit.WorldOrientation + this.BattleUnit.WorldPawns[i].OrientationOffset / 60;
						if (Mathf.Abs(facingSteps - ((int)orientation + 1.5f)) < Mathf.Abs(facingSteps - ((int)orientation - 1.5f)))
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
					// Inside this test isSubmerged is false, so the Sub animator flag is cleared
					// for submersibles that are surfaced.
					if (isSubmersible && !isSubmerged && this.BattleUnit.WorldPawns[i].Animator != null)
					{
						this.BattleUnit.WorldPawns[i].Animator.SetBool("Sub", isSubmerged);
					}
					// Each pawn walks to the formation slot at its FormationIndex, with a move
					// time scaled the same way as Duration.
					WorldBattleEventWarMove battleEvent = new WorldBattleEventWarMove(this.BattleUnit.WorldPawns[i], this.BattleUnit.WorldFormation.WorldFormationPositions[this.BattleUnit.WorldPawns[i].FormationIndex], orientation, moveDuration, this.BattleUnit.SpeedScaleFactor);
					this.BattleUnit.WorldPawns[i].Enqueue(battleEvent);
				}
			}
		}
		else if (this.BattleUnit.FillFormationFrontPositions(this.BattleUnit.WorldFormation) || isBattleSideUnit)
		{
			for (int j = 0; j < this.BattleUnit.WorldPawns.Length; j++)
			{
				if (this.BattleUnit.WorldPawns[j].IsAlive)
				{
					float moveDuration = WorldBattleEventWarMove.DefaultDuration;
					if (this.BattleUnit.SpeedScaleFactor > 0f)
					{
						moveDuration /= this.BattleUnit.SpeedScaleFactor;
					}
					if (isBattleSideUnit)
					{
						float facingSteps = (int)this.BattleUnit.WorldOrientation + this.BattleUnit.WorldPawns[j].OrientationOffset / 60;
						if (Mathf.Abs(facingSteps - ((int)orientation + 1.5f)) < Mathf.Abs(facingSteps - ((int)orientation - 1.5f)))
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
					if (isSubmersible && !isSubmerged && this.BattleUnit.WorldPawns[j].Animator != null)
					{
						this.BattleUnit.WorldPawns[j].Animator.SetBool("Sub", isSubmerged);
					}
					WorldBattleEventWarMove battleEvent = new WorldBattleEventWarMove(this.BattleUnit.WorldPawns[j], this.BattleUnit.WorldFormation.WorldFormationPositions[this.BattleUnit.WorldPawns[j].FormationIndex], orientation, moveDuration, this.BattleUnit.SpeedScaleFactor);
					this.BattleUnit.WorldPawns[j].Enqueue(battleEvent);
				}
			}
		}
		// Set only after the moves above, so the side-unit checks compare against the unit's
		// previous orientation.
		this.BattleUnit.WorldOrientation = orientation;
		List<BattleActionData_Projectile> projectiles = new List<BattleActionData_Projectile>();
		// Projectiles are gathered only for ranged or friendly attacks; in other cases the list
		// stays empty.
		if (isRanged || isFriendlyTarget)
		{
			if (this.AttackInstruction.UnitActionsInstructions != null && this.AttackInstruction.UnitActionsInstructions.Count > 0)
			{
				for (int k = 0; k < this.AttackInstruction.UnitActionsInstructions.Count; k++)
				{
					UnitActionInstruction.UnitActionInstructions unitActionInstructions = this.AttackInstruction.UnitActionsInstructions[k];
					if (unitActionInstructions.BattleAction != null)
					{
						projectiles.AddRange(this.AttackInstruction.UnitActionsInstructions[k].BattleAction.GetData<BattleActionData_Projectile>());
					}
				}
				if (projectiles.Count > 0)
				{
					BattleActionData_Projectile.RangeRestrictionType rangeType = BattleActionData_Projectile.RangeRestrictionType.LongRange;
					if (isCloseRange)
					{
						rangeType = BattleActionData_Projectile.RangeRestrictionType.CloseRange;
					}
					// Keeps only the projectiles valid for the chosen range; if none remain, an
					// error is logged and the empty list is still handed to the pawns.
					projectiles.RemoveAll((BattleActionData_Projectile match) => !match.IsValidForRangeType(rangeType));
					if (projectiles.Count == 0)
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
				// A pawn acts if the attack is ranged at distance, if its formation slot is in
				// front, or if the target is friendly; the other pawns take a Reserve and
				// AirDefense pose.
				if (isRanged && !isCloseRange || this.BattleUnit.WorldFormation.WorldFormationPositions[this.BattleUnit.WorldPawns[l].FormationIndex].IsFront || isFriendlyTarget)
				{
					WorldPawnAnimatorConstraint.PawnFlags pawnFlags = WorldPawnAnimatorConstraint.PawnFlags.Attack;
					if (isFriendlyTarget)
					{
						// Against a friendly target the Invoke flag replaces Attack, and
						// projectiles are still started.
						pawnFlags = WorldPawnAnimatorConstraint.PawnFlags.Invoke;
						this.BattleUnit.WorldPawns[l].OnRangedAttackStart(projectiles);
					}
					else if (isRanged)
					{
						if (!isCloseRange)
						{
							pawnFlags |= WorldPawnAnimatorConstraint.PawnFlags.Distance;
						}
						this.BattleUnit.WorldPawns[l].OnRangedAttackStart(projectiles);
					}
					// A random delay of up to 0.2 staggers the pawns so they do not all start
					// together.
					float delay = UnityEngine.Random.Range(0f, 0.2f);
					WorldBattleEventPawnFlags battleEvent = new WorldBattleEventPawnFlags(this.BattleUnit.WorldPawns[l], pawnFlags, delay);
					this.BattleUnit.WorldPawns[l].Enqueue(battleEvent);
					// Every acting pawn is counted and subscribed, so the state can end when the
					// last one reports ActionsFinished; if no pawn acts, only the timeout in Run
					// ends the state.
					this.attackingPawnsCount++;
					this.BattleUnit.WorldPawns[l].ActionsFinished += this.WorldBattlePawn_ActionsFinished;
				}
				else
				{
					WorldBattleEventPawnFlags battleEvent = new WorldBattleEventPawnFlags(this.BattleUnit.WorldPawns[l], WorldPawnAnimatorConstraint.PawnFlags.Reserve | WorldPawnAnimatorConstraint.PawnFlags.AirDefense, 0f);
					this.BattleUnit.WorldPawns[l].Enqueue(battleEvent);
				}
			}
		}
	}

	/// <summary>
	/// Sends the altitude event with false to the unit marked in ComputeAltitudeDifference, undoing
	/// the true notification from Begin; this runs before the abort check, so it happens in both
	/// cases.
	/// </summary>
	public override void End(bool abort)
	{
		base.End(abort);
		if (this.highestUnit != null)
		{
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

	/// <summary>
	/// On timeout, living pawns are unsubscribed from ActionsFinished before the state posts Idle.
	/// </summary>
	public override void Run()
	{
		base.Run();
		double time = Game.Time;
		double elapsedTime = time - this.startTime;
		if (elapsedTime >= (double)this.Duration)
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
	/// Compares the altitudes at the two units' 2D positions and notifies the higher unit with true
	/// and the positive difference; e.g. altitudes 3 and 5 give -2, so the target is notified with
	/// 2. Equal altitudes notify nobody and leave highestUnit null.
	/// </summary>
	private void ComputeAltitudeDifference()
	{
		Vector3 unitPosition2D = this.positionService.GetAbsoluteWorldPosition2D(this.BattleUnit.WorldPosition);
		Vector3 targetPosition2D = this.positionService.GetAbsoluteWorldPosition2D(this.Target.WorldPosition);
		float unitAltitude = this.positionService.GetAltitudeFromAbsoluteWorldPosition(unitPosition2D);
		float targetAltitude = this.positionService.GetAltitudeFromAbsoluteWorldPosition(targetPosition2D);
		float altitudeDifference = unitAltitude - targetAltitude;
		if (altitudeDifference != 0f)
		{
			if (altitudeDifference > 0f)
			{
				this.highestUnit = this.BattleUnit;
			}
			else
			{
				altitudeDifference = -altitudeDifference;
				this.highestUnit = this.Target;
			}
			this.highestUnit.AlterationController.NotifyEvent(Alteration_UnitStatChange.EventAltitude, new object[]
			{
				true,
				altitudeDifference
			});
		}
	}

	/// <summary>
	/// Each call removes one pawn's subscription and decrements the count; once the count is zero
	/// or below, the unit posts Idle.
	/// </summary>
	private void WorldBattlePawn_ActionsFinished(object sender, WorldBattlePawnActionsFinishedEventArgs args)
	{
		this.attackingPawnsCount--;
		args.BattlePawn.ActionsFinished -= this.WorldBattlePawn_ActionsFinished;
		if (this.attackingPawnsCount <= 0)
		{
			this.BattleUnit.PostStateChange(typeof(WorldBattleUnitState_Idle), new object[0]);
		}
	}

	/// <summary>
	/// Game.Time when Begin ran; Run measures Duration from it.
	/// </summary>
	private double startTime;

	private int attackingPawnsCount;

	private IWorldPositionningService worldPositionningService;

	private IGlobalPositionningService positionService;

	/// <summary>
	/// Unit that received the altitude notification, kept so that End can cancel it; it is null
	/// when the altitudes were equal.
	/// </summary>
	private WorldBattleUnit highestUnit;
}
