/*
 * Runs the confirmation dialog for declaring war on another empire. OnShow takes the target empire
 * and a text-key suffix, asks the foreign affairs department for the contract, and refreshes when
 * the contract arrives. RefreshContent prices the war term in empire points and enables the
 * declare button only when the treasury allows that transfer. Confirming pre-fills a war contract,
 * checks the cost again and posts an order proposing it. The panel closes when that order's ticket
 * is raised. Bind must run first, because the department references it sets are asserted later.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class WarDeclarationModalPanel : GuiPlayerControllerModalPanel {
    public AgePrimitiveLabel DeclarationTitle;
    public AgePrimitiveLabel DeclarationCostLabel;
    public AgePrimitiveLabel DeclarationDescriptionLabel;
    public AgeTransform DeclareButton;
    private DepartmentOfForeignAffairs departmentOfForeignAffairs;
    private DepartmentOfTheTreasury departmentOfTheTreasury;
    private DiplomaticContract diplomaticContract;
    private Empire otherEmpire;

    public override void Bind(Empire empire) {
        base.Bind(empire);
        // The departments are fetched only for a non-null empire, and the asserts elsewhere depend
        // on them.
        if (this.Empire != null) {
            this.departmentOfForeignAffairs = this.Empire.GetAgency<DepartmentOfForeignAffairs>();
            this.departmentOfTheTreasury = this.Empire.GetAgency<DepartmentOfTheTreasury>();
        }
    }

    public override void RefreshContent() {
        base.RefreshContent();
        // Without a contract the cost is unknown, so a dash is shown and declaring is blocked.
        if (this.diplomaticContract == null) {
            this.DeclarationCostLabel.Text = "-";
            this.DeclareButton.Enable = false;
            return;
        }
        Diagnostics.Assert(this.departmentOfForeignAffairs != null);
        DiplomaticTermDiplomaticRelationStateDefinition warTermDefinition = this.departmentOfForeignAffairs.GetDiplomaticTermDiplomaticRelationStateDefinition(this.diplomaticContract, DiplomaticRelationState.Names.War).FirstOrDefault<DiplomaticTermDiplomaticRelationStateDefinition>();
        // A contract with no war term available shows an infinite cost and keeps the button
        // disabled.
        if (warTermDefinition == null) {
            this.DeclarationCostLabel.Text = GuiFormater.Infinite.ToString();
            this.DeclareButton.Enable = false;
            return;
        }
        DiplomaticTermDiplomaticRelationState term = new DiplomaticTermDiplomaticRelationState(warTermDefinition, this.Empire, this.Empire, this.otherEmpire);
        float warCost = DepartmentOfForeignAffairs.GetEmpirePointCost(term, this.Empire);
        // The cost is passed as a negative transfer, meaning a withdrawal: a cost of 50 is checked
        // as -50 empire points.
        float transferAmount = -warCost;
        Diagnostics.Assert(this.departmentOfTheTreasury != null);
        this.DeclareButton.Enable = this.departmentOfTheTreasury.IsTransferOfResourcePossible(this.Empire, DepartmentOfTheTreasury.Resources.EmpirePoint, ref transferAmount);
        this.DeclarationCostLabel.Text = GuiFormater.FormatInstantCost(this.Empire, warCost, SimulationProperties.EmpirePoint, false, 0);
    }

    public override void Unbind() {
        this.otherEmpire = null;
        this.departmentOfForeignAffairs = null;
        this.departmentOfTheTreasury = null;
        this.diplomaticContract = null;
        // Fields are cleared before the base unbind.
        base.Unbind();
    }

    protected override IEnumerator OnHide(bool instant) {
        yield return base.OnHide(instant);
        // The target and contract are cleared only after the base hide has finished.
        this.diplomaticContract = null;
        this.otherEmpire = null;
        yield break;
    }

    protected override IEnumerator OnShow(params object[] parameters) {
        yield return base.OnShow(parameters);
        // parameters[0] is expected to be the target Empire. A different type yields null and
        // trips the assert below.
        if (parameters.Length > 0) {
            this.otherEmpire = (parameters[0] as Empire);
        }
        if (parameters.Length > 1) {
            // The suffix is spliced into localization keys. A suffix X gives
            // %ConfirmDeclareWarToXDescription, or %CannotDeclareWarToXDescription when the empire
            // can never declare war.
            string keySuffix = parameters[1] as string;
            if (DepartmentOfTheInterior.CanNeverDeclareWar(this.Empire)) {
                this.DeclarationTitle.Text = "%WarDeclarationModalPanelTitleImpossible";
                this.DeclarationDescriptionLabel.Text = "%CannotDeclareWarTo" + keySuffix + "Description";
            } else {
                this.DeclarationTitle.Text = "%WarDeclarationModalPanelTitleNeeded";
                this.DeclarationDescriptionLabel.Text = "%ConfirmDeclareWarTo" + keySuffix + "Description";
            }
        }
        Diagnostics.Assert(this.otherEmpire != null);
        this.DeclareButton.Enable = false;
        Diagnostics.Assert(this.departmentOfForeignAffairs != null);
        // The contract is cleared before the request, so RefreshContent shows the pending state
        // until OnContractRetrieved stores the result and refreshes again. If the callback runs
        // during the request, the contract is already set by then.
        this.diplomaticContract = null;
        this.departmentOfForeignAffairs.GetOrCreateContract(this.otherEmpire, new Action<DiplomaticContract>(this.OnContractRetrieved));
        this.RefreshContent();
        yield break;
    }

    private void OnCancelCB(GameObject obj) {
        this.HandleCancelRequest();
        // The cancel request is handled before the target is cleared.
        this.otherEmpire = null;
    }

    private void OnConfirmDeclarationCB(GameObject obj) {
        Diagnostics.Assert(this.Empire != null);
        Diagnostics.Assert(this.otherEmpire != null);
        Diagnostics.Assert(this.departmentOfForeignAffairs != null);
        this.departmentOfForeignAffairs.PreFillContract(this.otherEmpire, new Action<DiplomaticContract>(this.OnPreFillContractComplete), DiplomaticRelationState.Names.War);
    }

    /// <summary>
    /// Once the proposal order's ticket is raised, the panel forgets the contract and target and
    /// closes through the cancel path.
    /// </summary>
    private void OnContractPropositionComplete(object sender, TicketRaisedEventArgs e) {
        this.diplomaticContract = null;
        this.otherEmpire = null;
        this.HandleCancelRequest();
    }

    private void OnContractRetrieved(DiplomaticContract contract) {
        this.diplomaticContract = contract;
        this.RefreshContent();
    }

    private void OnPreFillContractComplete(DiplomaticContract diplomaticContract) {
        // The cost is checked again before posting. An unaffordable cost logs an error and leaves
        // the panel open with no order sent.
        float transferAmount = -DepartmentOfForeignAffairs.GetEmpirePointCost(this.diplomaticContract, this.Empire);
        if (!this.departmentOfTheTreasury.IsTransferOfResourcePossible(this.Empire, DepartmentOfTheTreasury.Resources.EmpirePoint, ref transferAmount)) {
            Diagnostics.LogError("Can't transfert the empire point amount {0}", new object[] {
                transferAmount
            });
            return;
        }
        OrderChangeDiplomaticContractState order = new OrderChangeDiplomaticContractState(this.diplomaticContract, DiplomaticContractState.Proposed);
        Ticket ticket;
        this.Empire.PlayerControllers.Client.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnContractPropositionComplete));
    }
}
