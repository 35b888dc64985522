/*
 * Plays the configured battle visual effects for the battle unit on its GameObject. An
 * AlterationBattleVisualEffect event triggers the effect's alteration events, sent either to the
 * selected unit or to each of its pawns, with the linked instruction appended as the last
 * parameter. If the effect has no transition, its hit information is applied at once. Otherwise a
 * transition is recorded and a projectile launched, and the effect finishes when a ProjectileHit
 * event with the same projectile data arrives. Finishing sends the transition's end events,
 * applies the hit information and ends the visual effect on the unit. RoundEnd clears any
 * transitions still waiting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using UnityEngine;
using UnityEngine.Rendering;
using Cyrotor.Unity.AssetBundle;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Graphics.SimpleParticles;
using Cyrotor.Unity.Game;
using Cyrotor.Xml.Serialization;

/// <summary>
/// Granular visual effects played in specified map entities.
/// </summary>
public class Alteration_BattleVisualEffect : Alteration
{
	/// <summary>
	/// Database name "Alteration_BattleVisualEffect"
	/// </summary>
	private readonly StaticString name = "Alteration_BattleVisualEffect";

	/// <summary>
	/// One transition waiting for its projectile to land, with the units and instruction needed to
	/// finish it later.
	/// </summary>
	public class ActiveBattleVisualEffectTransition
	{
		public ActiveBattleVisualEffectTransition(BattleVisualEffect battleVisualEffect, WorldBattleUnit sourceBattleUnit, WorldBattleUnit targetBattleUnit, WorldBattleUnit battleEffectTarget, IUnitReportInstruction linkedInstruction)
		{
			this.BattleVisualEffect = battleVisualEffect;
			this.SourceBattleUnit = sourceBattleUnit;
			this.TargetBattleUnit = targetBattleUnit;
			this.BattleEffectTarget = battleEffectTarget;
			this.LinkedInstruction = linkedInstruction;
		}
		
		public BattleVisualEffect BattleVisualEffect { get; private set; }
		public WorldBattleUnit SourceBattleUnit { get; private set; }
		public WorldBattleUnit TargetBattleUnit { get; private set; }
		public WorldBattleUnit BattleEffectTarget { get; private set; }
		public IUnitReportInstruction LinkedInstruction { get; private set; }
	}

	/// <summary>
	/// Created in OnAlterationAdded; HandleEvent relies on it being there.
	/// </summary>
	private List<ActiveBattleVisualEffectTransition> activeBattleVisualEffectTransitions;

	public override Cyrotor.StaticString Name
	{
		get
		{
			return name;
		}
	}

	/// <summary>
	/// The unit this alteration plays effects for; asserted present when the alteration is added.
	/// </summary>
	public WorldBattleUnit WorldBattleUnit { get; private set; }

	public override void OnAlterationAdded()
	{
		base.OnAlterationAdded();

		this.WorldBattleUnit = base.GetComponent<WorldBattleUnit>();
		Diagnostics.Assert(this.WorldBattleUnit != null);
		activeBattleVisualEffectTransitions = new List<ActiveBattleVisualEffectTransition>();
	}


	public override Response HandleEvent(Cyrotor.StaticString eventName, params object[] parameters)
	{
		if (eventName == Alteration.Events.AlterationBattleVisualEffect)
		{
			// arguments: WorldBattleUnit worldBattleUnitInstigator, BattleVisualEffect battleVisualEffect, IUnitReportInstruction linkedInstruction
			if (parameters.Length >= 3)
			{
				WorldBattleUnit worldBattleUnitInstigator = null;
				BattleVisualEffect battleVisualEffect = null;
				IUnitReportInstruction linkedInstruction = null;

				if (parameters[0] is WorldBattleUnit)
				{
					worldBattleUnitInstigator = parameters[0] as WorldBattleUnit;
				}

				if (parameters[1] is BattleVisualEffect)
				{
					battleVisualEffect = parameters[1] as BattleVisualEffect;
				}

				if (parameters[2] is IUnitReportInstruction)
				{
					linkedInstruction = parameters[2] as IUnitReportInstruction;
				}

				Diagnostics.Assert(battleVisualEffect != null);

				// The owning unit is passed in the instigator slot and the event's first parameter
				// in the target slot.
				this.LaunchBattleVisualEffect(this.WorldBattleUnit, worldBattleUnitInstigator, battleVisualEffect, linkedInstruction);
			}
		}
		else if (eventName == Alteration.Events.ProjectileHit)
		{
			if (parameters.Length >= 1 && parameters[0] is BattleActionData_Projectile)
			{
				BattleActionData_Projectile battleActionDataProjectile = parameters[0] as BattleActionData_Projectile;

                // Walks backwards so RemoveAt does not skip the next entry; every transition using
                // the hit projectile's data is finished.
                for (int i = activeBattleVisualEffectTransitions.Count - 1; i >= 0; i--)
                {
                    if (activeBattleVisualEffectTransitions[i].BattleVisualEffect.Transition.ProjectileData == battleActionDataProjectile)
                    {
                        this.OnBattleVisualEffectTransitionFinished(activeBattleVisualEffectTransitions[i]);
                        activeBattleVisualEffectTransitions.RemoveAt(i);
                    }
                }
			}
		}
		else if (eventName == Alteration.Events.RoundEnd)
		{
			// Waiting transitions are dropped without running their end events or applying their
			// hit information.
			activeBattleVisualEffectTransitions.Clear();
		}

		return Response.Pass;
	}

	private void LaunchBattleVisualEffect(WorldBattleUnit instigator, WorldBattleUnit target, BattleVisualEffect battleVisualEffect, IUnitReportInstruction linkedInstruction)
	{
		// InstigatorCurrentTarget falls back to the instigator when it has no current target; any
		// other selection method also leaves the instigator.
		WorldBattleUnit targetSelection = instigator;

		if (battleVisualEffect.UnitSelection == BattleVisualEffect.UnitSelectionMethod.EffectTarget)
		{
			targetSelection = target;
		}
		else if (battleVisualEffect.UnitSelection == BattleVisualEffect.UnitSelectionMethod.InstigatorCurrentTarget &&
			instigator.TargetCurrent != null)
		{
			targetSelection = instigator.TargetCurrent;
		}

        // Send events related to the BVE
		if (battleVisualEffect.AlterationEvents != null)
		{
			bool instigatorOnRightSideOfBattle = instigator.Unit.UnitDesign.Tags.Contains((StaticString)"BattleSideUnit"); 
			WorldPosition instigatorWorldPosition = instigator.WorldPosition;
			WorldPosition targetWorldPosition = target.WorldPosition;
			// Orientation from instigator towards target, used below to choose a right-side
			// animation variant.
			WorldOrientation instigatorWorldOrientation = this.worldPositionningService.GetOrientation(instigatorWorldPosition, targetWorldPosition);
			
			for (int i = 0; i < battleVisualEffect.AlterationEvents.Length; i++)
			{
				object[] parameters = battleVisualEffect.AlterationEvents[i].Params;
				
				if (parameters != null)
				{
					// Array.Resize gives a new array, so the effect's stored Params stay unchanged
					// while one extra slot is added for the instruction.
					Array.Resize(ref parameters, battleVisualEffect.AlterationEvents[i].Params.Length + 1);
				}
				else
				{
					parameters = new object[1];
				}
				
				// The linked instruction is always the last parameter, even when the event defines
				// no parameters of its own.
				parameters[parameters.Length - 1] = linkedInstruction;
				
				if (battleVisualEffect.Target == BattleVisualEffect.TargetType.Unit)
				{
					targetSelection.AlterationController.NotifyEvent(battleVisualEffect.AlterationEvents[i].EventName, parameters);
				}
				else if (battleVisualEffect.Target == BattleVisualEffect.TargetType.Pawn && targetSelection.WorldPawns != null)
				{
					// parameters is shared by all pawns, so the first entry is restored for each
					// pawn so the "_Right" suffix does not pile up.
					object originalFirstParameter = parameters[0];

					for (int j = 0; j < targetSelection.WorldPawns.Length; j++)
					{
						WorldPawn pawn = targetSelection.WorldPawns[j];
						
						if (pawn.AlterationController != null)
						{
							parameters[0] = originalFirstParameter;

							// decides if the orientation of the animation should be modified
							if (instigatorOnRightSideOfBattle)
							{
								// Adds the pawn's orientation offset, divided by 60, to the
								// instigator's orientation index.
								float combinedOrientations = (int)instigator.WorldOrientation + pawn.OrientationOffset / 60;

								// Picks "_Right" when the combined value is nearer the target
								// orientation plus 1.5 than minus 1.5; for example, with
								// orientation 3, offset 0 and target orientation 2, 0.5 beats 2.5.
								if (Mathf.Abs(combinedOrientations - ((int)instigatorWorldOrientation + 1.5f)) < Mathf.Abs(combinedOrientations - ((int)instigatorWorldOrientation - 1.5f)))
								{
									string animationEventName = parameters[0] as string;
									animationEventName += "_Right";
									parameters[0] = animationEventName;
								}
							}
							
							pawn.AlterationController.NotifyEvent(battleVisualEffect.AlterationEvents[i].EventName, parameters);
						}
					}
				}
			}
		}
		
		// Without a transition, the hit information is applied to the target right away and no
		// visual effect is started.
		if (battleVisualEffect.Transition == null)
		{
			this.WorldBattleUnit.ApplyHitInformationGivenByBattleVisualEffect(battleVisualEffect.BattleVisualEffectName, target);
		}
		else
		{
			// Paired with EndBattleVisualEffect in OnBattleVisualEffectTransitionFinished.
			this.WorldBattleUnit.StartBattleVisualEffect();

			WorldBattleUnit sourceBattleUnit = this.GetWorldBattleUnitFromSelectionMethod(instigator, target, battleVisualEffect.Transition.SourceUnitSelection);
			WorldBattleUnit targetBattleUnit = this.GetWorldBattleUnitFromSelectionMethod(instigator, target, battleVisualEffect.Transition.TargetUnitSelection);

			Diagnostics.Assert(targetBattleUnit != null);

			ActiveBattleVisualEffectTransition activeBattleVisualEffectTransition = new ActiveBattleVisualEffectTransition(battleVisualEffect, sourceBattleUnit, targetBattleUnit, target, linkedInstruction);

			// A projectile is launched only when the source exists and differs from the target;
			// otherwise the transition finishes at once.
			if (sourceBattleUnit != null && sourceBattleUnit != targetBattleUnit)
			{
				this.WorldBattleUnit.AlterationController.NotifyEvent(Alteration.Events.LaunchProjectile, sourceBattleUnit, targetBattleUnit, battleVisualEffect.Transition.ProjectileData);

				// Kept until a ProjectileHit event carries the same projectile data.
				activeBattleVisualEffectTransitions.Add(activeBattleVisualEffectTransition);
			}
			else
			{
				this.OnBattleVisualEffectTransitionFinished(activeBattleVisualEffectTransition);
			}
		}
	}


	private void OnBattleVisualEffectTransitionFinished(ActiveBattleVisualEffectTransition transition)
	{
		if (transition.BattleVisualEffect.Transition.TransitionEndAlterationEvents != null)
		{
			for (int i = 0; i < transition.BattleVisualEffect.Transition.TransitionEndAlterationEvents.Length; i++)
			{
				// End events go to the transition's target unit with their stored parameters only;
				// no instruction is appended here.
				transition.TargetBattleUnit.AlterationController.NotifyEvent(transition.BattleVisualEffect.Transition.TransitionEndAlterationEvents[i].EventName, transition.BattleVisualEffect.Transition.TransitionEndAlterationEvents[i].Params);
			}
		}
		
		// Hit information is applied to the effect target recorded when the effect was launched.
		this.WorldBattleUnit.ApplyHitInformationGivenByBattleVisualEffect(transition.BattleVisualEffect.BattleVisualEffectName, transition.BattleEffectTarget);

		this.WorldBattleUnit.EndBattleVisualEffect();
	}

	/// <summary>
	/// Returns null for any selection method not listed, and InstigatorCurrentTarget gives null
	/// when the instigator has no current target.
	/// </summary>
	private WorldBattleUnit GetWorldBattleUnitFromSelectionMethod(WorldBattleUnit instigator, WorldBattleUnit target, BattleVisualEffect.UnitSelectionMethod selectionMethod)
	{
		WorldBattleUnit selectedWorldBattleUnit = null;

		switch (selectionMethod)
		{
			case BattleVisualEffect.UnitSelectionMethod.Instigator:
				selectedWorldBattleUnit = instigator;
				break;
			
			case BattleVisualEffect.UnitSelectionMethod.EffectTarget:
				selectedWorldBattleUnit = target;
				break;
			
			case BattleVisualEffect.UnitSelectionMethod.InstigatorCurrentTarget:
				selectedWorldBattleUnit = instigator.TargetCurrent;
				break;
		}

		return selectedWorldBattleUnit;
	}
}
