/*
 * Drives one action button of the battle panel, tied to a unit body and to a battle action the
 * given contenders can use. SetupAction stores the contenders, action and body, loads the unit and
 * action icons, and counts the contenders' units able to use the action. It then either greys the
 * button out or hands off to UpdateActionState, finds the matching active action, and routes
 * button presses to the client object. UpdateActionState recounts the units, reads the action's
 * current state from the contenders and switches the button, status frame and cooldown sector to
 * match. SetupAction must run first, because the other methods read the contenders, action and
 * body it stores.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

[Diagnostics.Tag("Gui")]
public class BattleActionGroup : MonoBehaviour
{
    public AgeTransform UnitFrame;
    public AgePrimitiveImage UnitIcon;
    public AgePrimitiveLabel UnitNumber;
    public AgePrimitiveImage ActionImage;
    public AgeControlButton ActionButton;
    public AgePrimitiveSector Cooldown;
    public AgeModifierSector CooldownModifier;
    public AgePrimitiveImage StatusFrame;
    public AgeModifierAlpha StatusAlphaModifer;
    public AgeModifierScale StatusScaleModifer;
    public Color ActionIncantationColor;
    public Color ActionInProgressColor;

    public UnitBodyDefinition UnitBodyDefinition { get; private set; }
    public BattleActionUser BattleActionUser { get; private set; }

    /// <summary>
    /// Last matching action instance found on a living unit; UpdateActionState reads its round
    /// counters to draw the cooldown.
    /// </summary>
    private ActiveBattleAction activeAction;

    public IEnumerable<Contender> Contenders { get; private set; }

    /// <summary>
    /// forcedState is passed on to UpdateActionState, where any value other than None replaces the
    /// state read from the contenders.
    /// </summary>
    public void SetupAction(AgeTransform tableitem, IEnumerable<Contender> contenders, UnitBodyDefinition unitBodyDefinition, BattleActionUser battleAction, GameObject actionClient, BattleAction.State forcedState = BattleAction.State.None)
    {
        IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
        Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");

        this.Contenders = contenders;
        this.BattleActionUser = battleAction;
        this.UnitBodyDefinition = unitBodyDefinition;

        GuiElement guiElement;
        Texture2D thumbnailTexture;
        if (guiPanelHelper.TryGetGuiElement(this.UnitBodyDefinition.Name, out guiElement)
            && guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out thumbnailTexture))
        {
            this.UnitIcon.Image = thumbnailTexture;
        }

        Texture2D actionTexture;
        if (guiPanelHelper.TryGetGuiElement(this.BattleActionUser.Name, out guiElement) && guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Large, out actionTexture))
        {
            this.ActionImage.Image = actionTexture;
        }

        // The unit frame starts hidden; OnActionHoverCB shows it only while the button is hovered.
        this.UnitFrame.Alpha = 0;
        AgeTooltip actionButtonTooltip = this.ActionButton.AgeTransform.AgeTooltip;
        // The tooltip on the button is optional, so its content and client data are set only when
        // one exists.
        if (this.ActionButton.AgeTransform.AgeTooltip != null)
        {
            actionButtonTooltip.Content = (string)this.BattleActionUser.Name;
            actionButtonTooltip.ClientData = this.BattleActionUser;
        }

        // A unit counts when it stands on a valid world position, is alive or belongs to an action
        // that allows dead users, and has this body; for example, three units of this body with
        // one dead give 2, or 3 when CanBeAppliedByDeadUnit is true.
        int numberOfUnit = 0;
        foreach (Contender contender in this.Contenders)
        {
            numberOfUnit += contender.EncounterUnits.Count(unit =>
                unit.WorldPosition.IsValid
                && (unit.Unit.GetPropertyValue(SimulationProperties.Health) > 0f || battleAction.CanBeAppliedByDeadUnit)
                && unit.Unit.UnitDesign.UnitBodyDefinition.Name == this.UnitBodyDefinition.Name);
        }

        // True when at least one unit can use the action. An enabled button with no such unit is
        // disabled, and a disabled button with some units gets its full state refreshed; in the
        // other two cases the button is left as it is.
        bool deactivateAction = numberOfUnit > 0;
        if (this.ActionButton.AgeTransform.Enable == true && deactivateAction == false)
        {
            this.DeactivateAction();
        }
        else if (this.ActionButton.AgeTransform.Enable == false)
        {
            if (deactivateAction)
            {
                this.UpdateActionState(tableitem, forcedState);
            }
        }

        // Takes the first active action with this action's name on a living unit; the loop
        // conditions and the break stop all three loops once it is found. If nothing matches,
        // activeAction keeps its previous value.
        bool found = false;
        foreach (Contender contender in this.Contenders)
        {
            for (int i = 0; i < contender.EncounterUnits.Count && found == false; i++)
            {
                for (int j = 0; j < contender.EncounterUnits[i].ActiveBattleActions.Count && found == false; j++)
                {
                    EncounterUnit encounterUnit = contender.EncounterUnits[i];
                    ActiveBattleAction tempActiveAction = encounterUnit.ActiveBattleActions[j];
                    if (encounterUnit.Unit.GetPropertyValue(SimulationProperties.Health) > 0 && tempActiveAction.BattleActionName == BattleActionUser.Name)
                    {
                        this.activeAction = tempActiveAction;
                        found = true;
                    }
                }
            }

            if (found)
            {
                break;
            }
        }

        // Pressing the button calls the method named OnActionCB on actionClient and passes this
        // group as data.
        ActionButton.OnActivateMethod = "OnActionCB";
        ActionButton.OnActivateObject = actionClient;
        ActionButton.OnActivateDataObject = this;
    }

    /// <summary>
    /// Recounts the eligible units into the count label and disables the button when there are
    /// none, then derives the action's state and styles the button for it. When the action is
    /// missing from the database, the count and label are skipped and the state is still applied.
    /// </summary>
    public void UpdateActionState(AgeTransform tableitem, BattleAction.State forcedState = BattleAction.State.None)
    {
        var battleActionDatabase = Databases.GetDatabase<BattleAction>(false);
        Diagnostics.Assert(battleActionDatabase != null);
        BattleAction battleAction;
        int numberOfUnit = 0;
        if (battleActionDatabase.TryGetValue(BattleActionUser.Name, out battleAction))
        {
            foreach (Contender contender in this.Contenders)
            {
                numberOfUnit += contender.EncounterUnits.Count(unit =>
                    unit.WorldPosition.IsValid
                    && (unit.Unit.GetPropertyValue(SimulationProperties.Health) > 0f || battleAction.CanBeAppliedByDeadUnit)
                    && unit.Unit.UnitDesign.UnitBodyDefinition.Name == this.UnitBodyDefinition.Name);
            }

            this.UnitNumber.Text = "x " + numberOfUnit.ToString();
            // With no eligible unit the method stops here, so the table item's visibility and the
            // state styling below are left untouched.
            if (numberOfUnit == 0)
            {
                DeactivateAction();
                return;
            }
        }

        tableitem.Visible = true;

        // Seconds of cooldown animation for each remaining round.
        float roundDuration = 3;

        // Available is the fallback when no living unit carries a matching active action.
        BattleAction.State battleActionState = BattleAction.State.Available;
        bool found = false;
        foreach (Contender contender in this.Contenders)
        {
            for (int i = 0; i < contender.EncounterUnits.Count; i++)
            {
                for (int j = 0; j < contender.EncounterUnits[i].ActiveBattleActions.Count; j++)
                {
                    EncounterUnit encounterUnit = contender.EncounterUnits[i];
                    ActiveBattleAction tempActiveAction = encounterUnit.ActiveBattleActions[j];
                    if (encounterUnit.Unit.GetPropertyValue(SimulationProperties.Health) > 0 && tempActiveAction.BattleActionName == BattleActionUser.Name)
                    {
                        // The state comes from the contender that owns the matching unit. The
                        // search stops at the first match whose state is neither None nor
                        // Finished; otherwise it keeps going, so the last match wins.
                        contender.TryGetBattleActionUserState(this.BattleActionUser.Name, out battleActionState);
                        this.activeAction = tempActiveAction;
                        found = true;
                        if (found && battleActionState != BattleAction.State.None && battleActionState != BattleAction.State.Finished)
                        {
                            break;
                        }
                    }
                }

                if (found && battleActionState != BattleAction.State.None && battleActionState != BattleAction.State.Finished)
                {
                    break;
                }
            }

            if (found && battleActionState != BattleAction.State.None && battleActionState != BattleAction.State.Finished)
            {
                break;
            }
        }

        // A forced state overrides the state read above, but activeAction still comes from the
        // search.
        if (forcedState != BattleAction.State.None)
        {
            battleActionState = forcedState;
        }

        this.ActionButton.AgeTransform.Alpha = 1;

        // Available and Finished re-enable the button and hide all overlays. Selected and
        // Incantation show the status frame in the incantation color with reversed pulse
        // animations, and InProgress uses the in-progress color with forward animations. Cooldown
        // shows a partial sector. States not listed keep their current styling, apart from the
        // full button alpha.
        switch (battleActionState)
        {
            case BattleAction.State.Available:
            case BattleAction.State.Finished:
                this.ActionButton.AgeTransform.Enable = true;
                this.Cooldown.AgeTransform.Alpha = 0;
                this.CooldownModifier.Reset();
                this.StatusFrame.AgeTransform.Alpha = 0;
                this.StatusAlphaModifer.Reset();
                this.StatusScaleModifer.Reset();
                break;
            case BattleAction.State.Selected:
            case BattleAction.State.Incantation:
                this.ActionButton.AgeTransform.Enable = false;
                this.Cooldown.AgeTransform.Alpha = 0;
                this.CooldownModifier.Reset();
                this.StatusFrame.AgeTransform.Alpha = 1;
                this.StatusFrame.TintColor = this.ActionIncantationColor;
                this.StatusAlphaModifer.StartAnimationReverse();
                this.StatusScaleModifer.StartAnimationReverse();
                break;
            case BattleAction.State.InProgress:
                this.ActionButton.AgeTransform.Enable = false;
                this.Cooldown.AgeTransform.Alpha = 0;
                this.CooldownModifier.Reset();
                this.StatusFrame.AgeTransform.Alpha = 1;
                this.StatusFrame.TintColor = this.ActionInProgressColor;
                this.StatusAlphaModifer.StartAnimation();
                this.StatusScaleModifer.StartAnimation();
                break;
            case BattleAction.State.Cooldown:
                this.ActionButton.AgeTransform.Enable = false;
                this.StatusFrame.AgeTransform.Alpha = 0;
                this.StatusAlphaModifer.Reset();
                this.StatusScaleModifer.Reset();

                this.Cooldown.AgeTransform.Alpha = 0.7f;

                // With zero rounds remaining no animation is started and warnings are logged
                // instead; the first warning appears only when the search found no matching
                // action.
                if (this.activeAction.StateRemainingRound != 0)
                {
                    this.CooldownModifier.Duration = this.activeAction.StateRemainingRound * roundDuration;
                    // Elapsed fraction of the cooldown, and the cast makes the division
                    // fractional. With StateRoundDuration 4 and StateRemainingRound 1, Duration is
                    // 1 × 3 = 3 seconds and the start angle is 360 × 3 / 4 = 270 degrees.
                    var lastValue = (float)(this.activeAction.StateRoundDuration - this.activeAction.StateRemainingRound) / this.activeAction.StateRoundDuration;
                    this.CooldownModifier.StartMinAngle = 360 * lastValue;
                    this.CooldownModifier.StartAnimation();
                }
                else
                {
                    if (found == false)
                    {
                        Diagnostics.LogWarning("Active battle action not found!");
                    }

                    Diagnostics.LogWarning("Cannot display the cooldown of action {0} : StateRemainingRound = {1}, StateRoundDuration = {2}", this.activeAction.BattleActionName, this.activeAction.StateRemainingRound, this.activeAction.StateRoundDuration);
                }

                break;
        }
    }

    public void Reset()
    {
    }

    /// <summary>
    /// Disables the button, greys it to half opacity and hides the status frame and cooldown
    /// sector; the pulse and sector modifiers are not reset here.
    /// </summary>
    protected void DeactivateAction()
    {
        this.ActionButton.AgeTransform.Enable = false;
        this.ActionButton.AgeTransform.Alpha = 0.5f;
        this.StatusFrame.AgeTransform.Alpha = 0;
        this.Cooldown.AgeTransform.Alpha = 0;
    }

    /// <summary>
    /// Drops the references taken in SetupAction when the component is destroyed.
    /// </summary>
    protected void OnDestroy()
    {
        this.Contenders = null;
        this.UnitBodyDefinition = null;
        this.BattleActionUser = null;
    }

    /// <summary>
    /// Shows the unit frame while the given object's hover area reports Hovered, and hides it
    /// otherwise.
    /// </summary>
    private void OnActionHoverCB(GameObject obj)
    {
        this.UnitFrame.Alpha = obj.GetComponent<AgeControlHoverArea>().Hovered ? 1 : 0;
    }
}
