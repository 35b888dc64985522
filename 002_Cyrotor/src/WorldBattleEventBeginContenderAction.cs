/*
 * Plays the invocation visuals of a spell-driven contender action for the spell's visual duration.
 * In the constructor, Init looks up the spell and copies its visual effect duration; when anything
 * is missing, duration stays -1 and the first Execute finishes the event at once. Otherwise the
 * first Execute records Game.Time and starts an effect at each area position and at the area
 * center. Later Execute calls, once the duration has passed, finish the event and send the
 * matching stop effects, so Execute must be called repeatedly until IsFinished is true.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class WorldBattleEventBeginContenderAction : WorldBattleEvent<WorldBattleUnit>
{
    private double startTime;
    /// <summary>
    /// -1 means nothing to play; Init replaces it only when a visual effect is found.
    /// </summary>
    private double duration;
    private bool hasStarted;
    /// <summary>
    /// Stays null unless Init resolves the spell battle action; StartFeedback and StopFeedback
    /// dereference it and are reached only when duration was set from it.
    /// </summary>
    private SpellBattleAction spellBattleAction;

    public ContenderActionInstruction ContenderActionInstruction { get; private set; }
    public WorldBattleDirector BattleDirector { get; private set; }

    public WorldBattleEventBeginContenderAction(WorldBattleUnit context, ContenderActionInstruction contenderActionInstruction, WorldBattleDirector battleDirector)
        : base(context)
    {
        this.ContenderActionInstruction = contenderActionInstruction;
        this.BattleDirector = battleDirector;
        this.hasStarted = false;
        this.duration = -1;
        this.spellBattleAction = null;
        // Called last so it can overwrite the default duration set just above.
        this.Init();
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

    public override void Execute()
    {
        // A non-spell instruction, a missing database or spell, or an action without a visual
        // effect all leave duration at -1 and end here. A duration of 0 is not negative, so it
        // still takes one call to start and another to stop.
        if (this.duration < 0)
        {
            this.NeedExecution = false;
            return;
        }

        if (!this.hasStarted)
        {
            this.hasStarted = true;
            this.startTime = Game.Time;

            this.StartFeedback();
        }
        else if (this.startTime + this.duration <= Game.Time)
        {
            this.NeedExecution = false;
            this.StopFeedback();
        }
    }

    private void Init()
    {
        ContenderActionSpellInstruction contenderActionSpellInstruction = this.ContenderActionInstruction as ContenderActionSpellInstruction;
        if (contenderActionSpellInstruction == null)
        {
            return;
        }

        IDatabase<SpellDefinition> spellDefinitions = Databases.GetDatabase<SpellDefinition>(false);
        if (spellDefinitions == null)
        {
            Diagnostics.LogError("Can't retrieve the spellDefinition's database.");
            return;
        }

        SpellDefinition spellDefinition;
        if (!spellDefinitions.TryGetValue(contenderActionSpellInstruction.SpellName, out spellDefinition))
        {
            Diagnostics.LogError("The spell {0} can't be found in the database.", contenderActionSpellInstruction.SpellName);
            return;
        }

        // The spell battle action is chosen by the instruction's ActionName among the spell's
        // actions.
        this.spellBattleAction = spellDefinition.GetSpellBattleAction(this.ContenderActionInstruction.ActionName);

        // Both checks are needed because the duration comes from the visual effect itself.
        if (this.spellBattleAction != null && this.spellBattleAction.VisualEffect != null)
        {
            this.duration = this.spellBattleAction.VisualEffect.Duration;
        }
    }

    private void StartFeedback()
    {
        for (int i = 0; i < this.ContenderActionInstruction.EffectArea.Count; i++)
        {
            // One default FX is sent per effect area position, each facing Vector3.forward.
            this.Context.AlterationController.NotifyEvent(Alteration.Events.AlterationDefaultFx, this.spellBattleAction.VisualEffect.InvocationAssetPath, this.ContenderActionInstruction.EffectArea[i], Vector3.forward);
        }

        this.Context.AlterationController.NotifyEvent(Alteration.Events.AlterationDefaultFx, this.spellBattleAction.VisualEffect.InvocationCenterAssetPath, this.ContenderActionInstruction.EffectAreaCenter, Vector3.forward);
    }

    private void StopFeedback()
    {
        // Stop requests reuse the start asset paths with ";stop" appended and go to the same
        // positions as StartFeedback, so each started effect gets a matching stop.
        string invocationAssetPath = this.spellBattleAction.VisualEffect.InvocationAssetPath.ToString() + ";stop";

        string invocationCenterAssetPath = this.spellBattleAction.VisualEffect.InvocationCenterAssetPath.ToString() + ";stop";
        for (int i = 0; i < this.ContenderActionInstruction.EffectArea.Count; i++)
        {
            this.Context.AlterationController.NotifyEvent(Alteration.Events.AlterationDefaultFx, invocationAssetPath, this.ContenderActionInstruction.EffectArea[i], Vector3.forward);
        }
        this.Context.AlterationController.NotifyEvent(Alteration.Events.AlterationDefaultFx, invocationCenterAssetPath, this.ContenderActionInstruction.EffectAreaCenter, Vector3.forward);
    }
}
