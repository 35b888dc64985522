/*
 * Lets the player edit the empire plan of each plan class, or only simulate changes outside the
 * plan choice turn. OnLoad creates the child PlanAreaPanel and a new EmpirePlanSimulator. Bind
 * dereferences that simulator, so loading has to come before binding. OnShow seeds the simulator
 * with the projected plan of each class and refreshes the display. The Apply button is enabled
 * only while the simulated cost fits the empire point stock plus the points the current plan
 * already invests. Applying posts one change order for each class whose level differs, lowering
 * levels before raising them, then marks the choice as made and hides the panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework.Modding;
using UnityEngine;

public class EmpirePlanModalPanel : GuiPlayerControllerModalPanel
{
    public AgePrimitiveLabel PanelTitle;

    public AgeTransform ApplyButton;

    public AgeTransform CancelButton;

    public AgeTransform CloseButton;

    public AgePrimitiveLabel EmpirePointsValue;
    
    public AgeTransform PlanAreaContainer;

    public Transform PlanAreaPanelPrefab;

    public AgeTransform PlanEffectBreakdownContainer;

    public AgeTransform CannotEditGroup;

    public bool SimulationMode { get; set; }

    public override void Bind(Empire empire)
    {
        base.Bind(empire);

        DepartmentOfPlanificationAndDevelopment agency = this.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();

        // The cached class keys drive both the seeding loop in OnShow and the order loops in
        // OnApplyCB.
        this.empirePlanClasses = agency.GetEmpirePlanClasses();

        // Each change to the simulated queue re-evaluates whether Apply is enabled. Unbind removes
        // this handler.
        this.empirePlanSimulator.EmpirePlanQueueChanged += new EventHandler<ConstructionChangeEventArgs>(this.EmpirePlanSimulator_EmpirePlanQueueChanged);

        // The child panel is null before OnLoad and after OnUnload, so binding it is skipped in
        // those states.
        if (this.planAreaPanel != null)
        {
            this.planAreaPanel.Bind(this.Empire, this.empirePlanSimulator);
        }
    }

    public override void RefreshContent()
    {
        base.RefreshContent();

        DepartmentOfTheTreasury departmentOfTheTreasury = this.Empire.GetAgency<DepartmentOfTheTreasury>();

        float empirePointStockValue;
        // On failure the error is logged and the method carries on with whatever value the call
        // wrote to the out parameter.
        if (!departmentOfTheTreasury.TryGetResourceStockValue(this.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpirePoint, out empirePointStockValue, false))
        {
            Diagnostics.LogError("Can't get resource stock value {0} on simulation object {1}.", new object[] { DepartmentOfTheTreasury.Resources.EmpirePoint, this.Empire.SimulationObject });
        }

        DepartmentOfPlanificationAndDevelopment departmentOfPlanification = this.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
        // Points already invested in the current plan count as spendable. Example: a stock of 40
        // and an investment of 60 show 100.
        empirePointStockValue += departmentOfPlanification.GetCurrentEmpirePlanInvestment(DepartmentOfTheTreasury.Resources.EmpirePoint, null);
        this.EmpirePointsValue.Text = GuiFormater.FormatQuantity(empirePointStockValue, SimulationProperties.EmpirePoint, 0);

        this.planAreaPanel.RefreshContent();

        // In simulation mode nothing is applied, so the selection may cost more than the budget.
        // In edit mode an unaffordable selection is reset to the defaults and redrawn.
        if (!SimulationMode && this.planAreaPanel.EmpirePlanCost > empirePointStockValue)
        {
            // User can select more plans than he can afford. This should never be the case, then reset the content
            this.planAreaPanel.ResetDefaultContent();
            this.planAreaPanel.RefreshContent();
        }

        this.PanelTitle.Text = SimulationMode ? "%EmpirePlanSimulationTitle" : "%EmpirePlanEditionTitle";
        // Simulation mode shows only Close. Edit mode shows Apply and Cancel.
        this.ApplyButton.Visible = !this.SimulationMode;
        this.CancelButton.Visible = !this.SimulationMode;
        this.CloseButton.Visible = this.SimulationMode;

        // Can't edit EP if there is no city
        Diagnostics.Assert(Empire != null, "Invalid Empire when refreshing EmpirePlanModalPanel");
        DepartmentOfTheInterior departmentOfTheInterior = this.Empire.GetAgency<DepartmentOfTheInterior>();
        Diagnostics.Assert(departmentOfTheInterior != null, "Invalid DepartmentOfTheInterior when refreshing EmpirePlanModalPanel");
        Diagnostics.Assert(departmentOfTheInterior.Cities != null, "Invalid Cities List when refreshing EmpirePlanModalPanel");
        // With no cities, only Close and the CannotEditGroup are shown, whatever the mode.
        if (departmentOfTheInterior.Cities.Count == 0)
        {
            this.ApplyButton.Visible = false;
            this.CancelButton.Visible = false;
            this.CloseButton.Visible = true;
            this.CannotEditGroup.Visible = true;
        }
        else
        {
            this.CannotEditGroup.Visible = false;
        }
    }

    public override void Unbind()
    {
        if (this.planAreaPanel != null)
        {
            this.planAreaPanel.Unbind();
        }
        // A new delegate built on the same target and method compares equal, so this removes the
        // handler added in Bind.
        this.empirePlanSimulator.EmpirePlanQueueChanged -= new EventHandler<ConstructionChangeEventArgs>(this.EmpirePlanSimulator_EmpirePlanQueueChanged);
        this.empirePlanClasses = null;
        base.Unbind();
    }

    protected override IEnumerator OnHide(bool instant)
    {
        IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
        // Removes the end-of-turn handler added in OnShow.
        endTurnService.GameClientStateChange -= new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
        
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
        this.planAreaPanel = GuiPanel.Instanciate<PlanAreaPanel>(this.PlanAreaContainer, this.PlanAreaPanelPrefab, null);
        var planArea = this.PlanAreaContainer.GetComponent<AgeTransform>();
        planArea.Width = this.PlanAreaContainer.Width;
        planArea.Height = this.PlanAreaContainer.Height;
        this.planAreaPanel.Interactive = true;
        this.planAreaPanel.PlanEffectBreakdownContainer = this.PlanEffectBreakdownContainer;

        // Each load gets a fresh simulator, so no state survives an unload.
        this.empirePlanSimulator = new EmpirePlanSimulator();

        yield break;
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        // The child is shown on first display. Afterwards only its graphics are set up again.
        if (!this.planAreaPanel.IsVisible)
        {
            this.planAreaPanel.Show(new object[0]);
        }
        else
        {
            this.planAreaPanel.SetupGraphics();
        }

        DepartmentOfPlanificationAndDevelopment agency = this.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
        // SimulationMode is set before RefreshContent so that the title and buttons reflect it.
        this.SimulationMode = !agency.IsEmpirePlanChoiceTurn;

        for (int i = 0; i < this.empirePlanClasses.Length; i++)
        {
            StaticString key = this.empirePlanClasses[i];
            // Starts the simulation from each class's current projected plan.
            this.empirePlanSimulator.SubmitPlan(agency.GetCurrentProjectedEmpirePlanDefinition(key), false);
        }

        this.RefreshContent();
        // Evaluated after RefreshContent, because that refresh may reset the child's selection to
        // its defaults.
        this.ApplyButton.Enable = this.CanApplyCurrentEmpirePlan();

        IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
        // The panel closes itself when the turn ends, as handled in
        // EndTurnService_GameClientStateChange.
        endTurnService.GameClientStateChange += new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
    }

    protected override void OnUnload()
    {
        if (this.planAreaPanel != null)
        {
            this.planAreaPanel.Unbind();
            this.planAreaPanel.Unload();
            UnityEngine.Object.Destroy(this.planAreaPanel);
            this.planAreaPanel = null;
            // Simulator and class keys are cleared only when a child panel existed.
            this.empirePlanSimulator = null;
            this.empirePlanClasses = null;
        }
        base.OnUnload();
    }

    private bool CanApplyCurrentEmpirePlan()
    {
        DepartmentOfTheTreasury departmentOfTheTreasury = this.Empire.GetAgency<DepartmentOfTheTreasury>();

        float empirePointStockValue;
        if (!departmentOfTheTreasury.TryGetResourceStockValue(this.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpirePoint, out empirePointStockValue, false))
        {
            Diagnostics.LogError("Can't get resource stock value {0} on simulation object {1}.", new object[] { DepartmentOfTheTreasury.Resources.EmpirePoint, this.Empire.SimulationObject });
            // A failed stock lookup disables applying.
            return false;
        }

        DepartmentOfPlanificationAndDevelopment departmentOfPlanification = this.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
        empirePointStockValue += departmentOfPlanification.GetCurrentEmpirePlanInvestment(DepartmentOfTheTreasury.Resources.EmpirePoint, null);

        // Example: a stock of 40 plus 60 invested gives 100. A plan cost of 100 passes, but 101
        // fails.
        return this.planAreaPanel.EmpirePlanCost <= empirePointStockValue;
    }

    private void EmpirePlanSimulator_EmpirePlanQueueChanged(object sender, ConstructionChangeEventArgs e)
    {
        this.ApplyButton.Enable = this.CanApplyCurrentEmpirePlan();
    }

    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        string name = e.GameClientStateType.Name;
        // Only the turn-end client state closes the panel. Other states are ignored.
        if (name != null && name == "GameClientState_Turn_End")
        {
            this.Hide(false);
            return;
        }
    }

    private void OnApplyCB(GameObject obj)
    {
        // Affordability is rechecked at click time, so no order is posted while the cost exceeds
        // the budget.
        if (!this.CanApplyCurrentEmpirePlan())
        {
            return;
        }

        DepartmentOfPlanificationAndDevelopment agency = this.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();

		// Decreasing plan levels
        for (int i = 0; i < this.empirePlanClasses.Length; i++)
        {
            StaticString key = this.empirePlanClasses[i];
            EmpirePlanDefinition currentPlanDefinition = agency.GetProjectedEmpirePlanDefinition(key);
            EmpirePlanDefinition simulatedPlanDefinition = this.empirePlanSimulator.GetProjectedEmpirePlanDefinition(key);
			// Only classes whose simulated level is below the projected level post here. Example:
			// projected 2 and simulated 1 posts a level-1 order now. Simulated 3 is posted by the
			// next loop, and an equal level posts in neither loop.
			if (simulatedPlanDefinition.EmpirePlanLevel >= currentPlanDefinition.EmpirePlanLevel)
			{
				continue;
			}
            var order = new OrderChangeEmpirePlan(this.Empire.Index, simulatedPlanDefinition.EmpirePlanClass, simulatedPlanDefinition.EmpirePlanLevel);
            this.PlayerController.PostOrder(order);
		}
        // Increasing plan levels
        for (int i = 0; i < this.empirePlanClasses.Length; i++)
        {
            StaticString key = this.empirePlanClasses[i];
            EmpirePlanDefinition currentPlanDefinition = agency.GetProjectedEmpirePlanDefinition(key);
            EmpirePlanDefinition simulatedPlanDefinition = this.empirePlanSimulator.GetProjectedEmpirePlanDefinition(key);
            if (simulatedPlanDefinition.EmpirePlanLevel <= currentPlanDefinition.EmpirePlanLevel)
            {
                continue;
            }
            var order = new OrderChangeEmpirePlan(this.Empire.Index, simulatedPlanDefinition.EmpirePlanClass, simulatedPlanDefinition.EmpirePlanLevel);
            this.PlayerController.PostOrder(order);
        }

        // The choice is flagged as made even when no level differed and no order was posted.
        agency.IsEmpirePlanChoiced = true;
        this.Hide(false);
    }

    private void OnCancelCB(GameObject obj)
    {
        this.Hide(false);
    }

    private StaticString[] empirePlanClasses;

    private EmpirePlanSimulator empirePlanSimulator;

    private PlanAreaPanel planAreaPanel;
}
