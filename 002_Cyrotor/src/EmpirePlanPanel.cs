/*
 * Shows an empire's planning status around an embedded, read-only plan area subpanel. OnLoad
 * creates that subpanel, and OnLoadGame reads the plan period from the registry into
 * initialPlanTurn. Bind attaches an empire and its planning department to the subpanel. OnShow
 * shows or redraws the subpanel and then calls RefreshContent. RefreshContent picks which buttons
 * and title text to show, based on the current turn and whether this is a plan choice turn. OnHide
 * and OnUnload hide and then destroy the subpanel. RefreshContent reads Empire, so Bind must run
 * before the panel is shown.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class EmpirePlanPanel : GuiPanel
{
    public AgeControlButton SimulateButton;
    public AgeControlButton EditButton;
    public AgePrimitiveLabel EmpirePlanChoiceTitle;
    public AgePrimitiveImage EmpirePlanChoiceTurnSymbol;
    public AgePrimitiveLabel EmpirePlanChoiceRemainingTurnValue;
    public AgeTransform PlanAreaContainer;
    public Transform PlanAreaPanelPrefab;
    /// <summary>
    /// Created in OnLoad and destroyed in OnUnload; most methods skip their subpanel work while it
    /// is null.
    /// </summary>
    private PlanAreaPanel planAreaPanel;
    /// <summary>
    /// Holds the registry's plan period, or 0 if that value does not parse; RefreshContent hides
    /// both buttons until the turn reaches one less than it.
    /// </summary>
    private int initialPlanTurn;

    public Empire Empire { get; private set; }

    /// <summary>
    /// Unbinds any previous empire first, so the subpanel never keeps a stale binding when the
    /// panel is rebound.
    /// </summary>
    public void Bind(Empire empire)
    {
        if (this.Empire != null)
        {
            this.Unbind();
        }
        this.Empire = empire;
        this.planAreaPanel.Bind(this.Empire, this.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>());
    }

    public void Unbind()
    {
        if (this.Empire != null)
        {
            this.planAreaPanel.Unbind();
            this.Empire = null;
        }
    }

    public override void RefreshContent()
    {
        if (this.planAreaPanel == null)
        {
            return;
        }
        this.planAreaPanel.RefreshContent();
        DepartmentOfPlanificationAndDevelopment departmentOfPlanificationAndDevelopment = this.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
        Diagnostics.Assert(departmentOfPlanificationAndDevelopment != null);
        int currentTurn = global::Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>().Turn;
        // Example: with a period of 20, both buttons stay hidden for turns 0 to 18 and can appear
        // from turn 19. With a period of 0, the condition never holds for non-negative turns.
        if (currentTurn < initialPlanTurn - 1)
        {
            SimulateButton.AgeTransform.Visible = false;
            EditButton.AgeTransform.Visible = false;
        }
        else
        {
            // Exactly one of the two buttons is visible: Edit on a plan choice turn, Simulate on
            // any other turn.
            SimulateButton.AgeTransform.Visible = !departmentOfPlanificationAndDevelopment.IsEmpirePlanChoiceTurn;
            EditButton.AgeTransform.Visible = departmentOfPlanificationAndDevelopment.IsEmpirePlanChoiceTurn;
        }
        if (departmentOfPlanificationAndDevelopment.IsEmpirePlanChoiceTurn)
        {
            EmpirePlanChoiceTitle.Text = "%PlanAvailableTitle";
            EmpirePlanChoiceTitle.AgeTransform.AgeTooltip.Content = "%PlanAvailableDescription";
            EmpirePlanChoiceRemainingTurnValue.AgeTransform.Visible = false;
            EmpirePlanChoiceTurnSymbol.AgeTransform.Visible = false;
        }
        else
        {
            EmpirePlanChoiceTitle.Text = "%NextPlanTitle";
            EmpirePlanChoiceTitle.AgeTransform.AgeTooltip.Content = "%NextPlanDescription";
            EmpirePlanChoiceRemainingTurnValue.AgeTransform.Visible = true;
            EmpirePlanChoiceTurnSymbol.AgeTransform.Visible = true;
            // The remaining-turn count is shown only outside choice turns, together with its turn
            // symbol.
            EmpirePlanChoiceRemainingTurnValue.Text = departmentOfPlanificationAndDevelopment.EmpirePlanChoiceRemainingTurn.ToString();
        }
    }

    protected override IEnumerator OnHide(bool instant)
    {
        if (this.planAreaPanel != null)
        {
            this.planAreaPanel.Hide(false);
        }
        yield return base.OnHide(instant);
        yield break;
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        this.planAreaPanel = GuiPanel.Instanciate<PlanAreaPanel>(this.PlanAreaContainer, this.PlanAreaPanelPrefab,
            null);
        // Copies the container's width and height onto its AgeTransform component.
        AgeTransform ageTransform = this.PlanAreaContainer.GetComponent<AgeTransform>();
        ageTransform.Width = this.PlanAreaContainer.Width;
        ageTransform.Height = this.PlanAreaContainer.Height;
        // The embedded subpanel only displays the plan; it takes no input and has no effect
        // breakdown container.
        this.planAreaPanel.Interactive = false;
        this.planAreaPanel.PlanEffectBreakdownContainer = null;
        yield break;
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        // Reset first, so a missing or non-numeric registry value leaves 0 rather than the
        // previous game's period.
        initialPlanTurn = 0;
        string empirePlanPeriodString = Runtime.Registry.GetValue(
            "Gameplay/Agencies/DepartmentOfPlanificationAndDevelopment/EmpirePlanPeriod");
        int planPeriod;
        if (int.TryParse(empirePlanPeriodString, out planPeriod))
        {
            initialPlanTurn = planPeriod;
        }
        yield break;
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        // A subpanel that is already visible is not shown again; only its graphics are rebuilt.
        if (!this.planAreaPanel.IsVisible)
        {
            this.planAreaPanel.Show(new object[0]);
        }
        else
        {
            this.planAreaPanel.SetupGraphics();
        }
        this.RefreshContent();
        yield break;
    }

    protected override void OnUnload()
    {
        if (this.planAreaPanel != null)
        {
            this.planAreaPanel.Unload();
            // Unload runs before Destroy, and the field is cleared so later RefreshContent or
            // OnHide calls skip the subpanel.
            UnityEngine.Object.Destroy(this.planAreaPanel);
            this.planAreaPanel = null;
        }
        base.OnUnload();
    }

    /// <summary>
    /// Opens the plan modal panel with no parameters; the clicked object is ignored.
    /// </summary>
    private void OnSimulateCB(GameObject obj)
    {
        base.GuiService.Show(typeof(EmpirePlanModalPanel), new object[0]);
    }
}
