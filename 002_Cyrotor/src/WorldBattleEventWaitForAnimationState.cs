/*
 * Waits on a pawn until animator layer 0 is in a named state or until half a second of Time.time
 * has passed since construction. Each Execute call recomputes NeedExecution, so Execute must be
 * repeated until it clears. The second constructor also removes the given pawn flags when the
 * event reports finished.
 */
using UnityEngine;

public class WorldBattleEventWaitForAnimationState : WorldBattleEvent<WorldBattlePawn>
{
    public struct StateNames
    {
        public static string Invoke = "BattleAction_StateMachine.Battle_Action";
    }

    /// <summary>
    /// An absolute Time.time deadline rather than a remaining duration.
    /// </summary>
    protected float timeOut;

    protected string StateName { get; set; }
    protected bool NeedToRemoveFlags { get; set; }
    protected WorldPawnAnimatorConstraint.PawnFlags FlagsToRemoveWhenFinished { get; set; }

    public WorldBattleEventWaitForAnimationState(WorldBattlePawn context, string stateName)
        : base(context)
    {
        this.StateName = stateName;
        this.NeedToRemoveFlags = false;
        // The deadline starts at construction, so time the event spends queued before its first
        // Execute counts toward the 0.5 s.
        timeOut = Time.time + 0.5f; ;
    }

    public WorldBattleEventWaitForAnimationState(WorldBattlePawn context, string stateName, WorldPawnAnimatorConstraint.PawnFlags flagsToRemoveWhenFinished)
        : base(context)
    {
        this.StateName = stateName;
        this.NeedToRemoveFlags = true;
        this.FlagsToRemoveWhenFinished = flagsToRemoveWhenFinished;
        timeOut = Time.time  + 0.5f;;
    }

    public override bool IsFinished
    {
        get
        {
            if (this.NeedExecution)
            {
                return false;
            }
            if (this.NeedToRemoveFlags)
            {
                // The flags are cleared on every read of IsFinished after execution, not just
                // once; all other flag bits are kept.
                WorldPawnAnimatorConstraint unwantedFlags = this.Context.AnimatorConstraint;

                unwantedFlags.Flags &= ~this.FlagsToRemoveWhenFinished;
            }
            return true;
        }
    }

    public override void Execute()
    {
        // The event stays pending only while the state is absent and the deadline has not passed.
        // For example, an event built at 10.0 gives up at 10.5 even if the state never appears.
        this.NeedExecution = !(this.Context.Animator.GetCurrentAnimatorStateInfo(0).IsName(this.StateName)) && Time.time < timeOut;
    }
}
