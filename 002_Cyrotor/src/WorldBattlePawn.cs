/*
 * A battle pawn that runs a queue of battle events one at a time, counts projectiles in flight
 * during a ranged attack, and fades in or out as it appears, dies or is resurrected. Update drives
 * the queue through EventUpdate each frame and then steps a visibility state machine from
 * never-updated through alive to vanishing and deactivated. FinishAttack and OnProjectileHit work
 * together so that ActionsFinished is held back while launched projectiles are still flying.
 * PerformDeath on a dead pawn also raises ActionsFinished and clears the queue. Fade times are
 * divided by the animator speed scale when that scale is positive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Presentation;
using System.Linq;
using UnityEngine;

public class WorldBattlePawn : WorldPawn, IWorldBattleEventQueue<WorldBattlePawn>, IWorldBattleEventCompliant
{
	public event EventHandler<WorldBattlePawnActionsFinishedEventArgs> ActionsFinished;


	/// <summary>
	/// Visibility lifecycle read by Update and PerformDeath; NeverUpdated lets the first Update
	/// with a living unit fade the pawn in.
	/// </summary>
	private enum WorldBattlePawnState
	{
		NeverUpdated,
		Alive,
		DeadVanishing,
		DeadDeactivated
	}

	private bool deathHasBeenPerformed;
	/// <summary>
	/// Projectiles launched but not yet hit: LaunchProjectile adds one, OnProjectileHit removes
	/// one, and OnRangedAttackStart resets the count to zero.
	/// </summary>
	private int launchedProjectilesCount;
	private List<BattleActionData_Projectile> currentProjectilesData;
	/// <summary>
	/// Set when FinishAttack is called while projectiles are still in flight, so that the last hit
	/// raises ActionsFinished instead.
	/// </summary>
	private bool isWaitingForRemainingProjectiles;

	private WorldBattlePawnState worldBattlePawnState;
	private Queue<WorldBattleEvent<WorldBattlePawn>> worldBattleEventQueue = new Queue<WorldBattleEvent<WorldBattlePawn>>();
	public WorldBattleEvent<WorldBattlePawn> CurrentRunningEvent { get; private set; }

	private static float vanishingDuration = 5f;
	private static float apparitionDuration = 4f;


	public List<BattleActionData_Projectile> CurrentProjectileData { get { return this.currentProjectilesData; } }

	public override bool IsAlive { get { return this.AnimatorConstraint != null && !this.AnimatorConstraint.Death; } }

	public bool IsDisplayed { get; set; }


	/// <summary>
	/// Calls Clean on every pending event, including the running one, because it stays at the head
	/// of the queue until it finishes.
	/// </summary>
	public void ClearWorldBattleEventQueue()
	{
		while (worldBattleEventQueue.Count > 0)
		{
			var worldBattleEvent = worldBattleEventQueue.Dequeue();
			worldBattleEvent.Clean();
		}
		CurrentRunningEvent = null;
	}

	public void Enqueue(WorldBattleEvent<WorldBattlePawn> worldBattleEvent)
	{
		worldBattleEventQueue.Enqueue(worldBattleEvent);
	}

	/// <summary>
	/// Advances the queue by at most one event per call. The head is peeked, executed while
	/// NeedExecution is set, and dequeued only once IsFinished is true, so the next event starts on
	/// a later call. Returns false only when the queue is empty.
	/// </summary>
	public bool EventUpdate()
	{
		if (worldBattleEventQueue.Count == 0)
		{
			return false;
		}

		// New event to handle ?
		if (CurrentRunningEvent == null)
		{
			CurrentRunningEvent = worldBattleEventQueue.Peek();
		}

		if (CurrentRunningEvent != null)
		{
			if (CurrentRunningEvent.NeedExecution)
			{
				CurrentRunningEvent.Execute();
			}

			if (CurrentRunningEvent.IsFinished)
			{
				worldBattleEventQueue.Dequeue();
				CurrentRunningEvent = null;
			}
		}

		return true;
	}

	/// <summary>
	/// Falls back to the first entry when the index is out of range, e.g. index 3 of a two-entry
	/// list gives entry 0; returns null when there is no data.
	/// </summary>
	public BattleActionData_Projectile GetProjectileData(int preferredIndex)
	{
		if (this.currentProjectilesData == null || this.currentProjectilesData.Count == 0)
		{
			return null;
		}

		if (preferredIndex >= 0 && preferredIndex < this.currentProjectilesData.Count)
		{
			return this.currentProjectilesData[preferredIndex];
		}

		return this.currentProjectilesData[0];
	}

	public void LaunchProjectile()
	{
		launchedProjectilesCount++;
	}

	/// <summary>
	/// Ends the attack now if no projectile is in flight; otherwise ActionsFinished is deferred to
	/// OnProjectileHit.
	/// </summary>
	public void FinishAttack()
	{
		if (CanFinishAttack() == false)
		{
			this.isWaitingForRemainingProjectiles = true;
			return;
		}

		this.OnAttackEnd();
	}

	public bool HasFinishedDeathSequence()
	{
		return deathHasBeenPerformed;
	}

	public void OnRangedAttackStart(List<BattleActionData_Projectile> projectilesData)
	{
		this.launchedProjectilesCount = 0;
		this.currentProjectilesData = projectilesData;
		this.isWaitingForRemainingProjectiles = false;
	}

	/// <summary>
	/// E.g. two launched, then FinishAttack: the first hit leaves 1 and keeps waiting, and the
	/// second leaves 0 and raises ActionsFinished.
	/// </summary>
	public void OnProjectileHit(WorldBattleProjectile projectile)
	{
        this.AlterationController.NotifyEvent(Alteration.Events.AlterationHit);

		this.launchedProjectilesCount--;
		if (this.isWaitingForRemainingProjectiles && this.CanFinishAttack())
		{
			this.OnAttackEnd();
		}
	}

	public void PerformSpawn()
	{
		TransitionVisibilityTo(0f, 0f, true);
	}

	/// <summary>
	/// Does nothing while the unit is alive. Otherwise it raises ActionsFinished, leaves the
	/// formation and drops queued events. It then deactivates at once on instantKill, or starts a
	/// fade-out if the pawn was alive or never updated. A pawn that is already vanishing only has
	/// deathHasBeenPerformed set.
	/// </summary>
	public void PerformDeath(bool instantKill)
	{
		// Check if unit is still alive
		if (IsAlive)
		{
            return;
		}

		this.OnAttackEnd();

		this.FormationIndex = -1;

		this.ClearWorldBattleEventQueue();

		if (instantKill)
		{
			worldBattlePawnState = WorldBattlePawnState.DeadDeactivated;
			TransitionVisibilityTo(0f, 0f, true);
			gameObject.SetActive(false);
		}
		else if (worldBattlePawnState == WorldBattlePawnState.Alive ||
			worldBattlePawnState == WorldBattlePawnState.NeverUpdated)
		{
			// The fade-out is scaled by animator speed, e.g. 5 seconds at speed 2 gives 2.5
			// seconds; a non-positive scale keeps 5.
			worldBattlePawnState = WorldBattlePawnState.DeadVanishing;
			float time = vanishingDuration;
            if (this.AnimatorSpeedScale > 0f)
            {
                time = time / this.AnimatorSpeedScale;
            }
            TransitionVisibilityTo(0f, time, true);
		}
		else if (worldBattlePawnState == WorldBattlePawnState.DeadDeactivated)
		{
			TransitionVisibilityTo(0f, 0f, true);
			gameObject.SetActive(false);
		}
        this.deathHasBeenPerformed = true;
	}


    /// <summary>
    /// Reactivates the pawn in idle state at the given formation slot and position; it fades in
    /// only if it is displayed.
    /// </summary>
    public void PerformResurrection(int formationIndex, Vector3 position)
    {
		// Activate unit
        gameObject.SetActive(true);
        AnimatorConstraint.Flags = WorldPawnAnimatorConstraint.PawnFlags.Idle;
        this.FormationIndex = formationIndex;
        transform.localPosition = position;
		worldBattlePawnState = WorldBattlePawnState.Alive;

		if (IsDisplayed)
		{
			float time = apparitionDuration;
            if (this.AnimatorSpeedScale > 0f)
            {
                time = time / this.AnimatorSpeedScale;
            }
			TransitionVisibilityTo(1f, time, true);
		}
		
        deathHasBeenPerformed = false;
    }

	public void RoundEnd()
	{
		if (this.AlterationController != null)
		{
			this.AlterationController.NotifyEvent(Alteration.Events.RoundEnd);
		}
	}

	public void RoundStart()
	{
		// Drops pending events without calling Clean on them, unlike ClearWorldBattleEventQueue.
		worldBattleEventQueue.Clear();
		CurrentRunningEvent = null;

		if (this.AlterationController != null)
		{
			this.AlterationController.NotifyEvent(Alteration.Events.RoundStart);
		}
	}

    /// <summary>
    /// Coroutine that caches the animator constraint, adds the alteration components and subscribes
    /// to speed-scale changes, then runs the base ignition; Release removes the subscription.
    /// </summary>
    public override IEnumerator Ignite(Unit unit, int index, bool isInEquipmentPanel, Cyrotor.Unity.Framework.IServiceProvider serviceProvider)
    {
        Diagnostics.Assert(!isInEquipmentPanel);

        this.AnimatorConstraint = GetComponent<WorldPawnAnimatorConstraint>();

		IsDisplayed = true;

		this.AddFxAlteration();

        if (this.AnimatorConstraint != null)
        {
            this.AnimatorConstraint.AnimatorSpeedScaleChanged += this.WorldPawnAnimatorConstraint_AnimatorSpeedScaleChanged;
        }

        yield return base.Ignite(unit, index, isInEquipmentPanel, serviceProvider);
    }

	public override void Release()
	{
        if (this.AnimatorConstraint != null)
        {
            this.AnimatorConstraint.AnimatorSpeedScaleChanged -= this.WorldPawnAnimatorConstraint_AnimatorSpeedScaleChanged;
        }

		base.Release();
	}

	/// <summary>
	/// Adds each component only when the game object lacks it, so repeated calls add no duplicates.
	/// </summary>
	protected void AddFxAlteration()
	{
		if (GetComponent<MecanimEventEmitter>() == null)
		{
			gameObject.AddComponent<MecanimEventEmitter>();
		}

		if (GetComponent<Alteration_DefaultFx>() == null)
		{
			gameObject.AddComponent<Alteration_DefaultFx>();
		}

		if (GetComponent<Alteration_Death>() == null)
		{
			gameObject.AddComponent<Alteration_Death>();
		}

		if (GetComponent<Alteration_AnimationEvent>() == null)
		{
			gameObject.AddComponent<Alteration_AnimationEvent>();
		}

		if (GetComponent<Alteration_Projectile>() == null)
		{
			gameObject.AddComponent<Alteration_Projectile>();
		}
	}

	/// <summary>
	/// Does nothing without a unit; otherwise it advances the event queue first, then moves the
	/// visibility state.
	/// </summary>
	protected override void Update()
	{
		if (this.Unit == null)
		{
			return;
		}

		EventUpdate();

		if (worldBattlePawnState == WorldBattlePawnState.NeverUpdated && IsAlive)
		{
			worldBattlePawnState = WorldBattlePawnState.Alive;
			float time = apparitionDuration;
            if (this.AnimatorSpeedScale > 0f)
            {
                time = time / this.AnimatorSpeedScale;
            }
			TransitionVisibilityTo(1f, time, true);
		}
		else if ((worldBattlePawnState == WorldBattlePawnState.DeadVanishing ||
			 worldBattlePawnState == WorldBattlePawnState.DeadDeactivated) && IsAlive)
		{
			// A unit reported alive while in a dead state fades back in with the same timing as
			// its first appearance.
			worldBattlePawnState = WorldBattlePawnState.Alive;
			float time = apparitionDuration;
            if (this.AnimatorSpeedScale > 0f)
            {
                time = time / this.AnimatorSpeedScale;
            }
			TransitionVisibilityTo(1f, time, true);
		}
		else if (worldBattlePawnState == WorldBattlePawnState.Alive && !IsAlive
								&& GameManager.Preferences.GameGraphicSettings.StartUnitVanishingImmediatly)
		{
			// Fades out as soon as the unit dies only when the graphics preference asks for
			// immediate vanishing; otherwise the fade waits for PerformDeath.
			worldBattlePawnState = WorldBattlePawnState.DeadVanishing;
			float time = vanishingDuration;
            if (this.AnimatorSpeedScale > 0f)
            {
                time = time / this.AnimatorSpeedScale;
            }
			TransitionVisibilityTo(0f, time, true);
		}

		if (worldBattlePawnState == WorldBattlePawnState.DeadVanishing &&
		    IsDisplayed &&
		    CurrentVisibility() == 0f)
		{
			// Once a displayed, vanishing pawn is fully transparent, this deactivates its game
			// object.
			PerformDeath(true);
		}

		base.Update();
	}

	protected override bool ShouldFeedbackArmyCamouflageState()
	{
		return false;
	}

	/// <summary>
	/// True when there is no projectile data or no projectile remains in flight.
	/// </summary>
	private bool CanFinishAttack()
	{
        return this.currentProjectilesData == null || currentProjectilesData.Count <= 0 || this.launchedProjectilesCount <= 0;
	}

	private void OnAttackEnd()
	{
		if (this.ActionsFinished != null)
		{
			this.ActionsFinished(this, new WorldBattlePawnActionsFinishedEventArgs(this));
		}
	}

    /// <summary>
    /// Forwards the new speed factor to the alteration controller as a speed-change event.
    /// </summary>
    private void WorldPawnAnimatorConstraint_AnimatorSpeedScaleChanged(float newSpeedFactor)
    {
        this.AlterationController.NotifyEvent(Alteration.Events.PawnAnimatorSpeedScaleChange, newSpeedFactor);
    }
}
