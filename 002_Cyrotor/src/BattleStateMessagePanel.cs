/*
 * Shows a short localized message for the current phase of a bound encounter, sizes a shape to
 * that text, then hides itself after a delay. Bind stores the encounter, and RefreshContent picks
 * the text from the encounter state; during a battle in progress it uses the active player
 * controller's empire to tell targeting from resolution. OnInitialize finds the clipper children,
 * OnShow plays their modifiers forward and starts the auto-hide coroutine, and OnHide plays them
 * back. The player controller repository is only set in OnLoadGame, so a game must be loaded
 * before RefreshContent runs during a battle.
 */
#region Imports

using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;

using UnityEngine;

#endregion

public class BattleStateMessagePanel : GuiPanel
{
    public AgeTransform WidthShape;
    public AgePrimitiveLabel StateDescription;

    private AgeTransform topClipper;
    private AgeTransform bottomClipper;
    private IPlayerControllerRepositoryService playerControllerRepositoryService;

    public Encounter Encounter { get; private set; }

    public void Bind(Encounter encounter)
    {
        this.Encounter = encounter;
    }

    public void Unbind()
    {
        if (this.Encounter != null)
        {
            this.Encounter = null;
        }
    }

    public override void RefreshContent()
    {
        if (this.Encounter != null)
        {
            // States other than these three keep whatever text was shown before, but the width
            // below is still recomputed from it.
            switch (this.Encounter.EncounterState)
            {
                case EncounterState.Deployment:
                    this.StateDescription.Text = AgeLocalizer.Instance.LocalizeString("%BattleStateDeploymentDescription");
                    break;
                case EncounterState.BattleIsPending:
                    this.StateDescription.Text = AgeLocalizer.Instance.LocalizeString("%BattleStatePendingDescription");
                    break;
                case EncounterState.BattleIsInProgress:
                    if (IsInTargetingPhase())
                    {
                        this.StateDescription.Text = AgeLocalizer.Instance.LocalizeString("%BattleStateTargetingDescription");
                    }
                    else
                    {
                        this.StateDescription.Text = AgeLocalizer.Instance.LocalizeString("%BattleStateResolutionDescription");
                    }
                    break;
            }

            // The shape width follows the rendered text, and the negative half-width left offset
            // centers it on its anchor; a 300-pixel text gives an offset of -150.
            this.WidthShape.Width = this.StateDescription.Font.ComputeTextWidth(this.StateDescription.Text, false, false);
            this.WidthShape.PixelOffsetLeft = -0.5f * this.WidthShape.Width;
        }
    }
    #region GuiPanelElement

    protected override IEnumerator OnHide(bool instant)
    {
        if (this.topClipper != null && this.topClipper.HasModifiers)
        {
            this.topClipper.StartAllModifiers(false, false);
        }

        if (this.bottomClipper != null && this.bottomClipper.HasModifiers)
        {
            this.bottomClipper.StartAllModifiers(false, false);
        }

        yield return base.OnHide(instant);
    }

    protected override IEnumerator OnInitialize()
    {
        yield return base.OnInitialize();

        AgeTransform[] components = base.GetComponentsInChildren<AgeTransform>();
        foreach (AgeTransform age in components)
        {
            // Names are matched by suffix after upper-casing, so case does not matter; if several
            // children match, the last one visited is kept.
            if (age.name.ToUpper().EndsWith("TOPCLIPPER"))
            {
                this.topClipper = age;
            }
            else if (age.name.ToUpper().EndsWith("BOTTOMCLIPPER"))
            {
                this.bottomClipper = age;
            }
        }
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();

        this.playerControllerRepositoryService = Game.Services.GetService<IPlayerControllerRepositoryService>();
    }

    protected override void OnUnloadGame(IGame game)
    {
        this.playerControllerRepositoryService = null;
        base.OnUnloadGame(game);
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        if (this.topClipper != null && this.topClipper.HasModifiers)
        {
            // True plays the clipper modifiers forward on show, while OnHide passes false to play
            // them back.
            this.topClipper.StartAllModifiers(true, false);
        }
        if (this.bottomClipper != null && this.bottomClipper.HasModifiers)
        {
            this.bottomClipper.StartAllModifiers(true, false);
        }

        // The panel hides itself once the show animation and the fixed wait are over, with no
        // external call needed.
        this.StartCoroutine(AutoHide());
    }

    private IEnumerator AutoHide()
    {
        // wait until the modifiers are done
        while (this.AgeTransform.ModifiersRunning)
        {
            yield return null;
        }

        // wait an arbitrary amount of time
        yield return new WaitForSeconds(2f);
        
        // A non-instant hide goes through OnHide, which plays the clipper modifiers backwards.
        Hide(false);
    }
    #endregion

    private bool IsInTargetingPhase()
    {
        // Without an active player controller this always reports false, so an in-progress battle
        // shows the resolution text.
        if (this.playerControllerRepositoryService.ActivePlayerController != null)
        {
            foreach (Contender contender in Encounter.Contenders)
            {
                // Returns on the first contender of the active player's empire that is still
                // targeting; contenders of other empires are ignored.
                if (contender.Empire == this.playerControllerRepositoryService.ActivePlayerController.Empire && contender.ContenderState == ContenderState.TargetingPhaseInProgress)
                {
                    return true;
                }
            }
        }

        return false;
    }
}
