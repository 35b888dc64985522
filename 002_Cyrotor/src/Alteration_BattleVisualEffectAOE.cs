/*
 * Plays area-of-effect battle visuals on a battle unit by stepping through the targets of one AOE
 * hit, one target per launch. An AOE event wraps the hit in an ActiveBattleEffectAOE and launches
 * its first target at once. After that, Update launches each stored effect again whenever the
 * clock reaches its NextActivationTime, and drops the effect once no target comes back. Wait
 * events push an effect's next launch later, scaled by the unit's speed. Fx events send a default
 * fx aimed at the effect's current target. Later events find their effect by report instruction,
 * and fall back to the most recently added effect.
 */
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

using UnityEngine;

public class Alteration_BattleVisualEffectAOE : Alteration
{
    private readonly StaticString name = new StaticString("Alteration_BattleVisualEffectAOE");

    /// <summary>
    /// Effects in the order they were added, so the last entry is the fallback for wait and fx
    /// events whose instruction matches nothing. It is null until OnAlterationAdded runs, and
    /// IsRunning treats that as not running.
    /// </summary>
    private List<ActiveBattleEffectAOE> activeAOEEffects;

    /// <summary>
    /// Holds the last AOE hit information received, even after its effect has ended; launching
    /// reads each effect's own AOEHitInformation instead.
    /// </summary>
    public WorldBattleUnit.HitInformationAOE AOEHitInformation { get; private set; }

    public bool IsRunning { get { return this.activeAOEEffects != null && this.activeAOEEffects.Count > 0; } }

    public override StaticString Name { get { return name; } }

    public WorldBattleUnit WorldBattleUnit { get; set; }

    public override void OnAlterationAdded()
    {
        base.OnAlterationAdded();
        
        // The unit is used to apply hits, to start and end the battle visual effect, and to read
        // the speed scale. The assert expects this alteration to sit on a WorldBattleUnit object.
        this.WorldBattleUnit = base.GetComponent<WorldBattleUnit>();
        Diagnostics.Assert(this.WorldBattleUnit != null);
        this.activeAOEEffects = new List<ActiveBattleEffectAOE>();
    }

    public override Alteration.Response HandleEvent(StaticString eventName, params object[] parameters)
    {
        if (eventName == Alteration.Events.AlterationBattleVisualEffectAOE)
        {
            if (parameters.Length >= 1 && parameters[0] is WorldBattleUnit.HitInformationAOE)
            {
                this.AOEHitInformation = parameters[0] as WorldBattleUnit.HitInformationAOE;
                // The visual effect starts before the first launch. If that launch finds no
                // target, LaunchHitInformation calls EndBattleVisualEffect, so start and end still
                // pair up and the effect is never stored.
                this.WorldBattleUnit.StartBattleVisualEffect();

                ActiveBattleEffectAOE activeBattleEffectAOE = new ActiveBattleEffectAOE((WorldBattleUnit.HitInformationAOE)parameters[0]);
                // The first target is launched now instead of waiting for Update; only effects
                // that found a target join the list.
                if (this.LaunchHitInformation(activeBattleEffectAOE))
                {
                    this.activeAOEEffects.Add(activeBattleEffectAOE);
                }
            }
        }
        else if (eventName == Alteration.Events.AlterationBattleVisualEffectAOEWait)
        {
            if (parameters.Length >= 1 && parameters[0] is float)
            {
                float waitingTime = (float)parameters[0];
                // A faster unit waits less: a wait of 1.0 at scale 2 becomes 0.5 seconds. A zero
                // or negative scale leaves the wait as sent.
                if (this.WorldBattleUnit.SpeedScaleFactor > 0.0f)
                {
                    waitingTime /= this.WorldBattleUnit.SpeedScaleFactor;
                }

                ActiveBattleEffectAOE activeAOEEffect = null;
                if (parameters.Length >= 2 && parameters[1] is IUnitReportInstruction)
                {
                    activeAOEEffect = this.GetActiveEffectByInstruction(parameters[1] as IUnitReportInstruction);
                }
                // With no instruction or no match, the newest effect takes the wait; with no
                // active effect the event is ignored.
                if (activeAOEEffect == null)
                {
                    if (!this.IsRunning)
                    {
                        return Alteration.Response.Pass;
                    }

                    activeAOEEffect = this.activeAOEEffects[this.activeAOEEffects.Count - 1];
                    if (activeAOEEffect == null)
                    {
                        return Alteration.Response.Pass;
                    }
                }

                // LaunchHitInformation set this time to Time.time, so waits add up from that
                // launch. A launch at 10.0 followed by waits of 0.5 and 0.3 gives the next launch
                // at 10.8.
                activeAOEEffect.NextActivationTime += waitingTime;
            }
        }
        else if (eventName == Alteration.Events.AlterationBattleVisualEffectAOEFx || 
                 eventName == Alteration.Events.AlterationBattleVisualEffectAOEFxAttacker)
        {
            if (parameters.Length >= 1)
            {
                if (parameters[0] is string || parameters[0] is StaticString)
                {
                    ActiveBattleEffectAOE activeAOEEffect = null;
                    if (parameters.Length >= 2 && parameters[1] is IUnitReportInstruction)
                    {
                        activeAOEEffect = this.GetActiveEffectByInstruction(parameters[1] as IUnitReportInstruction);
                    }
                    if (activeAOEEffect == null)
                    {
                        if (!IsRunning)
                        {
                            return Alteration.Response.Pass;
                        }

                        activeAOEEffect = this.activeAOEEffects[this.activeAOEEffects.Count - 1];
                        if (activeAOEEffect == null)
                        {
                            return Alteration.Response.Pass;
                        }
                    }

                    // With no current target there is nothing to aim at, so no fx is sent.
                    if (activeAOEEffect.CurrentTarget != null)
                    {
                        // The attacker variant aims from the attacker toward the current target.
                        // It places the fx at the attacker's position.
                        if (eventName == Alteration.Events.AlterationBattleVisualEffectAOEFxAttacker)
                        {
                            WorldPosition targetPosition = activeAOEEffect.CurrentTarget.WorldPosition;
                            Vector3 targetPosition3d = this.positionService.Get3DPosition(targetPosition);
                            Vector3 attackerPosition3d =
                                this.positionService.Get3DPosition(activeAOEEffect.AOEHitInformation.AttackerUnit.WorldPosition);
                            Vector3 direction = targetPosition3d - attackerPosition3d;
                            this.WorldBattleUnit.AlterationController.NotifyEvent(
                                Alteration.Events.AlterationDefaultFx, parameters[0], activeAOEEffect.AOEHitInformation.AttackerUnit.WorldPosition, direction);
                        }
                        else
                        {
                            // CurrentPosition is where the previous target stood when this target
                            // was launched. For the first target it is Invalid, so this variant
                            // sends fx only from the second target onward, travelling from the
                            // previous target to the current one.
                            if (activeAOEEffect.CurrentPosition.IsValid)
                            {
                                WorldPosition targetPosition = activeAOEEffect.CurrentTarget.WorldPosition;
                                Vector3 targetPosition3d = this.positionService.Get3DPosition(targetPosition);
                                Vector3 oPosition3d = this.positionService.Get3DPosition(activeAOEEffect.CurrentPosition);
                                Vector3 direction = targetPosition3d - oPosition3d;
                                this.WorldBattleUnit.AlterationController.NotifyEvent(
                                    Alteration.Events.AlterationDefaultFx, parameters[0], activeAOEEffect.CurrentPosition, direction);
                            }
                        }
                    }
                }
            }
        }
        return Alteration.Response.Pass;
    }

    /// <summary>
    /// Moves an effect on by one target. It first records the current target's position as the new
    /// start point. It then fetches the target at CurrentHitInformationIndex; if one comes back, it
    /// applies that unit's hits, resets the timer to now, notifies the realization visual effect,
    /// and advances the index. When no target comes back, it ends the unit's visual effect and
    /// returns false. For a hit with two targets, launches use index 0 and then index 1, and the
    /// third call returns false.
    /// </summary>
    private bool LaunchHitInformation(ActiveBattleEffectAOE aoeEffect)
    {
        if (aoeEffect.CurrentTarget == null)
        {
            aoeEffect.CurrentPosition = WorldPosition.Invalid;
        }
        else
        {
            aoeEffect.CurrentPosition = aoeEffect.CurrentTarget.WorldPosition;
        }

        aoeEffect.ComputeTarget();
        if (aoeEffect.CurrentTarget != null)
        {
            List<WorldBattleUnit.HitInformation> hitInformation = aoeEffect.GetHitInformation();
            if (hitInformation != null)
            {
                this.WorldBattleUnit.ApplyHitInformation(hitInformation);
            }

            // Any wait that arrives later is measured from this launch. With no wait, Update
            // launches again on its next frame, because the time check uses >=.
            aoeEffect.NextActivationTime = Time.time;
            // This reads the effect's own AOEHitInformation, so overlapping effects each use
            // their own instruction.
            if (!string.IsNullOrEmpty(aoeEffect.AOEHitInformation.AOEInstruction.RealizationVisualEffectName))
            {
                // The instruction passed here is the same value GetActiveEffectByInstruction
                // compares against.
                this.WorldBattleUnit.WorldEncounter.WorldBattleDirector.NotifyBattleVisualEffectToUnitAndPawns(
                    this.WorldBattleUnit,
                    this.WorldBattleUnit,
                    Alteration.Events.BattleActionStart,
                    aoeEffect.AOEHitInformation.AOEInstruction.RealizationVisualEffectName,
                    aoeEffect.AOEHitInformation.AOEInstruction);
            }
        }
        else
        {
            // Each effect that runs out of targets ends the unit's battle visual effect, even
            // while other effects are still in the list.
            this.WorldBattleUnit.EndBattleVisualEffect();
            return false;
        }
        aoeEffect.CurrentHitInformationIndex++;
        return true;
    }

    /// <summary>
    /// Returns the first effect in list order whose instruction is the same object, using == on the
    /// interface type; returns null when none matches.
    /// </summary>
    private ActiveBattleEffectAOE GetActiveEffectByInstruction(IUnitReportInstruction instruction)
    {
        for (int i = 0; i < this.activeAOEEffects.Count; i++)
        {
            if (this.activeAOEEffects[i].AOEHitInformation.AOEInstruction == instruction)
            {
                return this.activeAOEEffects[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Runs every frame. Each due effect launches at most one target per frame. The loop runs
    /// backward so that RemoveAt(i) only shifts entries that have already been visited.
    /// </summary>
    private void Update()
    {
        if (this.IsRunning)
        {
            float time = Time.time;

            for (int i = this.activeAOEEffects.Count - 1; i >= 0; i--)
            {
                if (this.activeAOEEffects[i].CanLaunchNextHitInformation(time) == true)
                {
                    if (!this.LaunchHitInformation(this.activeAOEEffects[i]))
                    {
                        this.activeAOEEffects.RemoveAt(i);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tracks one AOE hit's progress through its targets: the index of the next target, the current
    /// target, the position of the previous target, and the earliest time for the next launch.
    /// NextActivationTime starts at 0, so a new effect is due at once.
    /// </summary>
    public class ActiveBattleEffectAOE
    {
        public int CurrentHitInformationIndex { get; set; }

        public WorldPosition CurrentPosition { get; set; }

        public WorldBattleUnit CurrentTarget { get; set; }

        public WorldBattleUnit.HitInformationAOE AOEHitInformation { get; private set; }

        public float NextActivationTime { get; set; }

        public ActiveBattleEffectAOE(WorldBattleUnit.HitInformationAOE hitInformation)
        {
            this.AOEHitInformation = hitInformation;
            this.CurrentHitInformationIndex = 0;
            this.CurrentTarget = null;
        }

        public bool CanLaunchNextHitInformation(float currentTime)
        {
            if (currentTime >= this.NextActivationTime)
            {
                return true;
            }
            return false;
        }

        public void ComputeTarget()
        {
            // Stores whatever the hit information returns for the current index; a null result is
            // what makes LaunchHitInformation end the effect.
            this.CurrentTarget = this.AOEHitInformation.GetHitInformationTargetByIndex(this.CurrentHitInformationIndex);
        }

        public List<WorldBattleUnit.HitInformation> GetHitInformation()
        {
            if (this.CurrentTarget != null)
            {
                return this.AOEHitInformation.GetHitInformationByUnit(this.CurrentTarget);
            }
            else
            {
                return null;
            }
        }
    }
}
