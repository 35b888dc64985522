/*
 * Turns animation events on a battle pawn into battle actions: hits apply pending hit information,
 * projectile cues launch the pawn's projectile at the unit's current target, and attack-end cues
 * return the pawn to idle and finish its attack. The unit is taken from the parent transform and
 * the pawn from the same GameObject.
 */
using System;
using Cyrotor;
using UnityEngine;
using UnityEngine.Rendering;
using Cyrotor.Unity.AssetBundle;
using Cyrotor.Unity.Framework;

public class Alteration_AnimationEvent : Alteration
{
	private WorldBattleUnit worldBattleUnit;
	private WorldBattlePawn worldBattlePawn;
	private readonly StaticString name = "Alteration_AnimationEvent";

	public override Cyrotor.StaticString Name
	{
		get
		{
			return name;
		}
	}

	public override void OnAlterationAdded()
	{
		base.OnAlterationAdded();

		// A pawn without a parent leaves worldBattleUnit null, so HandleEvent ignores every event.
		if (base.gameObject.transform.parent != null)
		{
			this.worldBattleUnit = base.gameObject.transform.parent.GetComponent<WorldBattleUnit>();
		}

		this.worldBattlePawn = base.GetComponent<WorldBattlePawn>();
	}

	/// <summary>
	/// Handles the event.
	/// </summary>
	/// <param name='eventName'>
	/// Event name.
	/// </param>
	/// <param name='parameters'>
	/// Parameters.
	/// </param>
	public override Alteration.Response HandleEvent(StaticString eventName, params object[] parameters)
	{
		if (worldBattleUnit == null || worldBattlePawn == null)
		{
			return Response.Pass;
		}
		
		if (eventName == Alteration.Events.AlterationHit)
		{
			// Applies only the hit information marked for application on hit, and only when some
			// is pending.
			if (this.worldBattleUnit.HitInformationGiven != null && this.worldBattleUnit.HitInformationGiven.Count > 0)
			{
				this.worldBattleUnit.ApplyHitInformationGivenByApplicationMethod(BattleEffect.BattleEffectRealizationApplicationMethod.OnHit);
			}
		}
		else if (eventName == Alteration.Events.AlterationProjectile)
		{
			// The projectile index arrives as a StaticString; a missing, non-StaticString or
			// non-numeric value leaves it at 0.
			int projectileIndex = 0;

			if (parameters.Length >= 1 && parameters[0] is StaticString)
			{
				int.TryParse((parameters[0] as StaticString).ToString(), out projectileIndex);
			}
			
			// Sent back through the pawn's own controller, so another alteration on the pawn
			// handles the actual launch.
			this.worldBattlePawn.AlterationController.NotifyEvent(Alteration.Events.LaunchProjectile, this.worldBattlePawn, this.worldBattleUnit.TargetCurrent, this.worldBattlePawn.GetProjectileData(projectileIndex));
		}
		else if (eventName == Alteration.Events.AlterationAttackEnd)
		{
			// A dead pawn keeps its current animator flags, but its attack is still finished.
			if (this.worldBattlePawn.IsAlive)
			{
				this.worldBattlePawn.AnimatorConstraint.Flags = WorldPawnAnimatorConstraint.PawnFlags.Idle;
				this.worldBattlePawn.AnimatorConstraint.ForwardFlagsToAnimator();
			}
			
			this.worldBattlePawn.FinishAttack();
		}
		
		// Always Pass, so alterations later in the list also receive these events.
		return Alteration.Response.Pass;
	}
}
