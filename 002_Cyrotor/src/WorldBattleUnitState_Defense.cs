/*
 * Plays a unit's defense against an attacker, with an optional strike back. Begin reads the
 * attacker and the defense instruction, and treats a non-empty StrikeBacks array as a
 * counterattack. It applies a Defense formation and queues animation events on each living pawn.
 * Front pawns attack only during a counterattack with a positive BattleRange; those pawns are
 * counted and subscribed to ActionsFinished. If no pawn attacks, the state waits for the
 * attacker's AttackEnded event instead. In either case Run forces Idle after the scaled duration,
 * and End calls OnAttackEnd only for a counterattack that was not aborted.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WorldBattleUnitState_Defense : WorldBattleUnitState
{
	public WorldBattleUnitState_Defense(WorldBattleUnit battleUnit) : base(battleUnit)
	{
		IGameService service = Services.GetService<IGameService>();
		this.worldPositionningService = service.Game.Services.GetService<IWorldPositionningService>();
		Diagnostics.Assert(this.worldPositionningService != null, "Failed to retrieve the world positionning service.");
	}

	public float Duration { get; private set; }

	public WorldBattleUnit Attacker { get; private set; }

	public UnitActionDefendInstruction DefenseInstruction { get; private set; }

	/// <summary>
	/// Expects parameters[0] to be the attacking WorldBattleUnit and parameters[1] the
	/// UnitActionDefendInstruction.
	/// </summary>
	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		Diagnostics.Assert(parameters.Length >= 2);
		this.Attacker = (WorldBattleUnit)parameters[0];
		this.DefenseInstruction = (UnitActionDefendInstruction)parameters[1];
		// A strike back makes this a counterattack; only then does the unit target the attacker
		// and block pawn interruption.
		this.counterAttack = (this.DefenseInstruction.StrikeBacks.Length > 0);
		// Uses the same timeout of 5 as an attack, divided by a positive speed factor.
		this.Duration = 5f;
		this.startTime = Game.Time;
		if (this.BattleUnit.SpeedScaleFactor > 0f)
		{
			this.Duration /= this.BattleUnit.SpeedScaleFactor;
		}
		this.BattleUnit.CheckNewBattleEvents = false;
		this.BattleUnit.PawnsCanBeInterrupted = !this.counterAttack;
		this.attackingPawnsCount = 0;
		if (this.counterAttack)
		{
			this.BattleUnit.TargetCurrent = this.Attacker;
		}
		bool isBattleSideUnit = this.BattleUnit.Unit.UnitDesign.Tags.Contains("BattleSideUnit");
		WorldOrientation orientation = this.worldPositionningService.GetOrientation(this.BattleUnit.WorldPosition, this.Attacker.WorldPosition);
		// A side unit that will not strike back keeps its current facing instead of turning toward
		// the attacker.
		if (isBattleSideUnit && !this.counterAttack)
		{
			orientation = this.BattleUnit.WorldOrientation;
		}
		// Always a Defense formation; it replaces the current one only when it differs and
		// CanUpdateFormation rounds above zero.
		WorldFormation worldFormation = WorldFormation.GetFormation(orientation, this.BattleUnit.WorldPawns.Length, WorldFormation.WorldFormationType.Defense);
		bool isSubmersible = this.BattleUnit.EncounterUnit.UnitDuplicatedSimulationObject.Tags.Contains(DownloadableContent16.UnitAbilitySubmersible);
		bool isSubmerged = isSubmersible && this.BattleUnit.EncounterUnit.UnitDuplicatedSimulationObject.Tags.Contains(DownloadableContent16.UnitActionAbilitySubmerged);
		if (this.BattleUnit.WorldFormation != worldFormation && Mathf.RoundToInt(this.BattleUnit.EncounterUnit.GetPropertyValue(SimulationProperties.CanUpdateFormation)) > 0)
		{
			this.BattleUnit.WorldFormation = worldFormation;
			this.BattleUnit.Reoriente(this.BattleUnit.WorldFormation, this.worldPositionningService.GetDirection(this.BattleUnit.WorldPosition, this.Attacker.WorldPosition));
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
					// Side-unit pawns are turned left or right only when they will strike back,
					// using the same 1.5-step comparison as the attack state.
					if (isBattleSideUnit && this.counterAttack)
					{
						float pawnOrientation = (int)this.BattleUnit.WorldOrientation + this.BattleUnit.WorldPawns[i].OrientationOffset / 60;
						if (Mathf.Abs(pawnOrientation - ((int)orientation + 1.5f)) < Mathf.Abs(pawnOrientation - ((int)orientation - 1.5f)))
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
					if (isSubmersible && !isSubmerged && this.BattleUnit.WorldPawns[i].Animator != null)
					{
						this.BattleUnit.WorldPawns[i].Animator.SetBool("Sub", isSubmerged);
					}
					WorldBattleEventWarMove battleEvent = new WorldBattleEventWarMove(this.BattleUnit.WorldPawns[i], this.BattleUnit.WorldFormation.WorldFormationPositions[this.BattleUnit.WorldPawns[i].FormationIndex], orientation, moveDuration, this.BattleUnit.SpeedScaleFactor);
					this.BattleUnit.WorldPawns[i].Enqueue(battleEvent);
				}
			}
		}
		else if (this.BattleUnit.FillFormationFrontPositions(this.BattleUnit.WorldFormation))
		{
			// Reached when the formation is kept and FillFormationFrontPositions returned true;
			// unlike the attack state, being a side unit does not trigger these moves on its own.
			for (int j = 0; j < this.BattleUnit.WorldPawns.Length; j++)
			{
				if (this.BattleUnit.WorldPawns[j].IsAlive)
				{
					float moveDuration = WorldBattleEventWarMove.DefaultDuration;
					if (this.BattleUnit.SpeedScaleFactor > 0f)
					{
						moveDuration /= this.BattleUnit.SpeedScaleFactor;
					}
					if (isBattleSideUnit && this.counterAttack)
					{
						float pawnOrientation = (int)this.BattleUnit.WorldOrientation + this.BattleUnit.WorldPawns[j].OrientationOffset / 60;
						if (Mathf.Abs(pawnOrientation - ((int)orientation + 1.5f)) < Mathf.Abs(pawnOrientation - ((int)orientation - 1.5f)))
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
		// Set after the moves, so the side-unit checks above use the previous orientation.
		this.BattleUnit.WorldOrientation = orientation;
		// BattleRange is read from the unit; a counterattack only makes pawns attack when this
		// value is positive.
		float battleRange = this.BattleUnit.Unit.GetPropertyValue(SimulationProperties.BattleRange);
		bool isRangedStrikeBack = false;
		if (this.counterAttack)
		{
			// Only the first strike back decides whether the response is ranged and supplies its
			// projectiles.
			isRangedStrikeBack = this.DefenseInstruction.StrikeBacks[0].IsRanged;
		}
		List<BattleActionData_Projectile> list = new List<BattleActionData_Projectile>();
		if (isRangedStrikeBack && this.DefenseInstruction.StrikeBacks[0].UnitActionsInstructions != null && this.DefenseInstruction.StrikeBacks[0].UnitActionsInstructions.Count > 0)
		{
			for (int k = 0; k < this.DefenseInstruction.StrikeBacks[0].UnitActionsInstructions.Count; k++)
			{
				UnitActionInstruction.UnitActionInstructions unitActionInstructions = this.DefenseInstruction.StrikeBacks[0].UnitActionsInstructions[k];
				if (unitActionInstructions.BattleAction != null)
				{
					list.AddRange(this.DefenseInstruction.StrikeBacks[0].UnitActionsInstructions[k].BattleAction.GetData<BattleActionData_Projectile>());
				}
			}
			if (list.Count > 0)
			{
				// Strike-back projectiles are always filtered for close range, whatever the
				// distance to the attacker.
				BattleActionData_Projectile.RangeRestrictionType rangeType = BattleActionData_Projectile.RangeRestrictionType.CloseRange;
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
		// Pawns that are not attacking take the Reserve pose when the attacker is in another
		// contender group or, if the attacker has a positive MindControlCounter, when it is in the
		// same group.
		bool takesReservePose = this.Attacker.EncounterUnit.Contender.Group != this.BattleUnit.EncounterUnit.Contender.Group;
		if (this.Attacker.EncounterUnit.GetPropertyValue(SimulationProperties.MindControlCounter) > 0f)
		{
			takesReservePose = !takesReservePose;
		}
		for (int l = 0; l < this.BattleUnit.WorldPawns.Length; l++)
		{
			if (this.BattleUnit.WorldPawns[l].IsAlive)
			{
				if (isRangedStrikeBack)
				{
					// Every living pawn receives the projectile list for a ranged strike back,
					// including pawns that end up in reserve.
					this.BattleUnit.WorldPawns[l].OnRangedAttackStart(list);
				}
				// Front pawns attack and are counted, and continue skips the reserve pose for
				// them; pawns with neither role get no new event.
				if (this.counterAttack && battleRange > 0f)
				{
					if (this.BattleUnit.WorldFormation.WorldFormationPositions[this.BattleUnit.WorldPawns[l].FormationIndex].IsFront)
					{
						float delay = UnityEngine.Random.Range(0f, 0.2f);
						WorldBattleEventPawnFlags attackEvent = new WorldBattleEventPawnFlags(this.BattleUnit.WorldPawns[l], WorldPawnAnimatorConstraint.PawnFlags.Attack, delay);
						this.BattleUnit.WorldPawns[l].Enqueue(attackEvent);
						this.attackingPawnsCount++;
						this.BattleUnit.WorldPawns[l].ActionsFinished += this.WorldBattlePawn_ActionsFinished;
						continue;
					}
				}
				if (takesReservePose)
				{
					WorldBattleEventPawnFlags reserveEvent = new WorldBattleEventPawnFlags(this.BattleUnit.WorldPawns[l], WorldPawnAnimatorConstraint.PawnFlags.Reserve | WorldPawnAnimatorConstraint.PawnFlags.AirDefense, 0f);
					this.BattleUnit.WorldPawns[l].Enqueue(reserveEvent);
				}
			}
		}
		// With no attacking pawns, the defense ends when the attacker reports AttackEnded rather
		// than waiting on its own pawns.
		if (this.attackingPawnsCount == 0)
		{
			this.Attacker.AttackEnded += this.WorldBattleUnit_AttackEnded;
		}
	}

	/// <summary>
	/// Only a completed counterattack reports OnAttackEnd; a plain defense does not.
	/// </summary>
	public override void End(bool abort)
	{
		base.End(abort);
		if (abort)
		{
			return;
		}
		if (this.counterAttack)
		{
			this.BattleUnit.OnAttackEnd();
		}
	}

	public override void Run()
	{
		base.Run();
		double time = Game.Time;
		double elapsedTime = time - this.startTime;
		if (elapsedTime >= (double)this.Duration)
		{
			// On timeout the state drops its AttackEnded subscription and, for a counterattack,
			// the subscriptions of living pawns, before posting Idle.
			this.Attacker.AttackEnded -= this.WorldBattleUnit_AttackEnded;
			if (this.counterAttack)
			{
				for (int i = 0; i < this.BattleUnit.WorldPawns.Length; i++)
				{
					if (this.BattleUnit.WorldPawns[i].IsAlive)
					{
						this.BattleUnit.WorldPawns[i].ActionsFinished -= this.WorldBattlePawn_ActionsFinished;
					}
				}
			}
			this.BattleUnit.PostStateChange(typeof(WorldBattleUnitState_Idle), new object[0]);
		}
	}

	/// <summary>
	/// Counts down the acting pawns and unsubscribes each one; the last one to finish posts Idle.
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
	/// Unsubscribes from the unit that raised the event and posts Idle when no pawn is still
	/// counted as attacking.
	/// </summary>
	private void WorldBattleUnit_AttackEnded(object sender, WorldBattleUnitActionsFinishedEventArgs args)
	{
		args.BattleUnit.AttackEnded -= this.WorldBattleUnit_AttackEnded;
		if (this.attackingPawnsCount <= 0)
		{
			this.BattleUnit.PostStateChange(typeof(WorldBattleUnitState_Idle), new object[0]);
		}
	}

	private double startTime;

	private int attackingPawnsCount;

	private IWorldPositionningService worldPositionningService;

	/// <summary>
	/// True when the defense instruction carries at least one strike back.
	/// </summary>
	private bool counterAttack;
}
