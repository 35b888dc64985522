using UnityEngine;

/// <summary>
/// This kind of event is used to enqueue a "trigger" change of pawn's flags.
/// To prevent the negative effect because animation are sometimes a bit behind the animation
/// state, put a delay on those ones.
/// </summary>
public class WorldBattleEventPawnTriggerFlags : WorldBattleEvent<WorldBattlePawn>
{
    public WorldPawnAnimatorConstraint.PawnTriggerFlags PawnTriggerFlags { get; set; }
    public float Delay { get; private set; }

    public WorldBattleEventPawnTriggerFlags(WorldBattlePawn context, WorldPawnAnimatorConstraint.PawnTriggerFlags pawnTriggerFlags, float delay = 0)
        : base(context)
    {
        this.PawnTriggerFlags = pawnTriggerFlags;
        this.Delay = delay;
    }

    public override bool IsFinished
    {
        get
        {
            if (this.NeedExecution)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Unlike the plain flags step, trigger flags are set without checking whether the pawn is
    /// alive.
    /// </summary>
    public override void Execute()
    {
        if (this.Delay > 0)
        {
            this.Delay -= Time.deltaTime;
            if (this.Delay <= 0)
            {
                this.Context.AnimatorConstraint.TriggerFlags = PawnTriggerFlags;
                this.NeedExecution = false;
            }
        }
        else
        {
            this.Context.AnimatorConstraint.TriggerFlags = PawnTriggerFlags;
            this.NeedExecution = false;
        }
    }
}
