using UnityEngine;

/// <summary>
/// This kind of event is used to enqueue a change of pawn's flags.
/// To prevent the negative effect because animation are sometimes a bit behind the animation
/// state, put a delay on those ones.
/// </summary>
public class WorldBattleEventPawnFlags : WorldBattleEvent<WorldBattlePawn>
{
    public WorldPawnAnimatorConstraint.PawnFlags PawnFlags { get; set; }
    public float Delay { get; private set; }

    public WorldBattleEventPawnFlags(WorldBattlePawn context, WorldPawnAnimatorConstraint.PawnFlags pawnFlags, float delay = 0)
        : base(context)
    {
        this.PawnFlags = pawnFlags;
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
    /// A positive delay counts down by frame time; flags are set only on the frame it reaches zero,
    /// and only on a living pawn.
    /// </summary>
    public override void Execute()
    {
        if (this.Delay > 0)
        {
            this.Delay -= Time.deltaTime;
            if (this.Delay <= 0)
            {
                if (this.Context.IsAlive)
                {
                    this.Context.AnimatorConstraint.Flags = PawnFlags;
                }
                this.NeedExecution = false;
            }
        }
        else
        {
            // Check that the pawn is still alive, it throws exceptions otherwise
            if(this.Context.IsAlive == true)
            {
                this.Context.AnimatorConstraint.Flags = PawnFlags;
            }
            this.NeedExecution = false;
        }
    }
}
