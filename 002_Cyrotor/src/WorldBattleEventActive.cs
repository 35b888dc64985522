using UnityEngine;

/// <summary>
/// This kind of event is used to properly disable a unit, making it invisible
/// and disable the interactions with him.
/// </summary>
public class WorldBattleEventActive : WorldBattleEvent<WorldBattleUnit>
{
    public WorldBattleEventActive(WorldBattleUnit context, bool active)
        : base(context)
    {
        this.Active = active;
    }

    public bool Active { get; set; }

    /// <summary>
    /// Finishes as soon as Execute has run once, since activation is immediate.
    /// </summary>
    public override bool IsFinished
    {
        get
        {
            if (NeedExecution)
            {
                return false;
            }
            return true;
        }
    }

    public override void Execute()
    {
        this.Context.gameObject.SetActive(Active);
        this.NeedExecution = false;
    }
}
