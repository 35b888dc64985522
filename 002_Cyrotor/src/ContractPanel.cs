/*
 * Shows a diplomatic contract's terms in three tables: symmetric terms, one-sided terms provided
 * by this empire, and one-sided terms provided by the other empire. Bind stores the contract and
 * both empires and flags a refresh, and the refresh loop enabled in OnLoad then calls
 * RefreshContent. The one-sided tables are positioned below the symmetric table, and the scroll
 * area's height is set from all three. Clicks and edits on term lines are forwarded by name to the
 * GameObject passed to OnShow.
 */
#region

using System;
using System.Collections;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

#endregion

public class ContractPanel : GuiPanel
{
	#region Constructors and Finalizer

	public ContractPanel()
	{
	}

	#endregion

	#region Public Methods

	public void Bind(IDiplomaticContract contract, Empire myEmpire, Empire otherEmpire)
	{
		this.diplomaticContract = contract;
        this.myEmpire = myEmpire;
        this.otherEmpire = otherEmpire;

        // Setting NeedRefresh defers the rebuild to the refresh loop instead of rebuilding
        // immediately.
        this.NeedRefresh = true;
	}

	public void Unbind()
	{
		// Only the contract is cleared here; the two empires stay stored.
		this.diplomaticContract = null;
	}

    /// <summary>
    /// The order of the steps matters. The one-sided tables read the symmetric table's height for
    /// their Y, and AdjustHeights reads all three tables' positions and sizes.
    /// </summary>
    public override void RefreshContent()
    {
        base.RefreshContent();

        this.RefreshBilateralTermsTable();
        this.RefreshUnilateralTermsTable(this.MyUnilateralTermsTable, this.myEmpire);
        this.RefreshUnilateralTermsTable(this.TheirUnilateralTermsTable, this.otherEmpire);
        this.AdjustHeights();

        this.TermsScrollView.OnPositionRecomputed();

        ContractPanelTitle.Text = "%NegotiationContractTermsNegotiationTitle";
        // The default title is for a negotiation. It changes to the declaration title only when
        // the contract has terms and its proposition method is Declaration.
        if (DiplomaticContract.Terms.Count > 0 && DiplomaticContract.GetPropositionMethod() == DiplomaticTerm.PropositionMethod.Declaration )
        {
            ContractPanelTitle.Text = "%NegotiationContractTermsDeclarationTitle";
        }

    }

    public void OnClickContractTermLine(ContractTermLine contractTermLine)
    {
        // Events are forwarded only while the panel is visible and has a selection client from
        // OnShow.
        if (base.IsVisible && this.selectionClient != null && contractTermLine != null)
        {
            this.selectionClient.SendMessage("OnClickContractTermLine", contractTermLine);
        }
    }

    public void OnChangeContractTermLineQuantity(ContractTermLine contractTermLine)
    {
        if (base.IsVisible && this.selectionClient != null && contractTermLine != null)
        {
            this.selectionClient.SendMessage("OnChangeContractTermLineQuantity", contractTermLine);
        }
    }

    public void OnChangeContractTermLineThirdEmpire(ContractTermLine contractTermLine)
    {
        if (base.IsVisible && this.selectionClient != null && contractTermLine != null)
        {
            this.selectionClient.SendMessage("OnChangeContractTermLineThirdEmpire", contractTermLine);
        }
    }
    #endregion

    #region Methods

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        if (parameters.Length > 0)
        {
            // The first parameter becomes the selection client. If it is not a GameObject, the
            // client is null and the forwarded events stop.
            this.selectionClient = parameters[0] as GameObject;
        }
    }

	protected override IEnumerator OnHide(bool instant)
	{
		this.NeedRefresh = false;
		// Clearing the client in OnHide stops events from being forwarded while the panel is
		// hidden.
		this.selectionClient = null;

		yield return base.OnHide(instant);
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();

        this.UseRefreshLoop = true;
		// The delegate is created once here, reused for every table refresh, and released in
		// OnUnload.
		this.refreshTermLineDelegate = this.RefreshTermLine;
	}

	protected override void OnUnload()
	{
		this.refreshTermLineDelegate = null;

		base.OnUnload();
    }

    private void RefreshBilateralTermsTable()
    {
        // clear contracts if any
        for (int i = 0; i < this.BilateralTermsTable.GetChildren().Count; i++)
        {
            this.BilateralTermsTable.GetChildren()[i].GetComponent<ContractTermLine>().Unbind();
        }

        var termsList = this.DiplomaticContract.Terms
                            .Where(term => term.Definition.ApplicationMethod == DiplomaticTerm.ApplicationMethod.Symetric)
                            .ToList();

        // The height is reset before the children are reserved and arranged.
        this.BilateralTermsTable.Height = 0;
        this.BilateralTermsTable.ReserveChildren(termsList.Count, this.BilateralTermLinePrefab, "Term");
        this.BilateralTermsTable.RefreshChildrenIList(termsList, this.refreshTermLineDelegate, true, false);
        this.BilateralTermsTable.ArrangeChildren();
    }

    private void RefreshUnilateralTermsTable(AgeTransform termsTable, Empire empireWhichProvides)
    {
        // clear contracts if any
        for (int i = 0; i < termsTable.GetChildren().Count; i++)
        {
            termsTable.GetChildren()[i].GetComponent<ContractTermLine>().Unbind();
        }

        var termsList = this.DiplomaticContract.Terms
                            .Where(term => term.Definition.ApplicationMethod != DiplomaticTerm.ApplicationMethod.Symetric && term.EmpireWhichProvides == empireWhichProvides)
                            .ToList();

        termsTable.Height = 0;
        termsTable.ReserveChildren(termsList.Count, this.UnilateralTermLinePrefab, "Term");
        termsTable.RefreshChildrenIList(termsList, this.refreshTermLineDelegate, true, false);
        termsTable.ArrangeChildren();

        if (this.BilateralTermsTable.Height == 0)
        {
            termsTable.Y = 0;
        }
        else
        {
            // Places the table below the symmetric table. For example, a symmetric table of height
            // 120, an offset of 10 and a margin of 5 give Y = 125.
            termsTable.Y = this.BilateralTermsTable.Height + termsTable.PixelOffsetTop - BilateralTermsTable.VerticalMargin;
        }
    }

	private void RefreshTermLine(AgeTransform tableitem, DiplomaticTerm term, int index)
	{
		ContractTermLine termLine = tableitem.GetComponent<ContractTermLine>();
		// A table item without a ContractTermLine is logged as an error and left as it is.
		if (termLine == null)
		{
			Diagnostics.LogError("In the ContractPanel, trying to refresh a table item that is not a ContractTermLine");
			return;
		}

		// Passes this panel to the line along with the term.
		termLine.Bind(term, this);
		termLine.RefreshContent();
	}

	private void AdjustHeights()
	{       
		// Uses the lowest bottom edge of the three tables. With the symmetric table at 120, this
		// empire's table at Y 125 with height 60 and the other table at Y 125 with height 40, the
		// result is 185.
		this.VirtualArea.Height = Mathf.Max(this.BilateralTermsTable.Height, this.MyUnilateralTermsTable.Y + this.MyUnilateralTermsTable.Height, this.TheirUnilateralTermsTable.Y + this.TheirUnilateralTermsTable.Height);

		if (this.AdjustHeightToContent)
		{
			// When enabled, the panel's own height follows its content.
			base.AgeTransform.Height = this.VirtualArea.Height;
		}
	}

	#endregion

	#region Properties

	public bool AdjustHeightToContent { get; set; }

	public IDiplomaticContract DiplomaticContract
	{
		get
		{
			return this.diplomaticContract;
		}
	}

	#endregion

	#region Instance variables
	public UnityEngine.Transform BilateralTermLinePrefab;
	public UnityEngine.Transform UnilateralTermLinePrefab;
	public AgePrimitiveLabel ContractPanelTitle;
    public AgeTransform BilateralTermsTable;
    public AgeTransform MyUnilateralTermsTable;
    public AgeTransform TheirUnilateralTermsTable;
	public AgeControlScrollView TermsScrollView;
	public AgeTransform VirtualArea;

	private IDiplomaticContract diplomaticContract;
    private Empire myEmpire;
    private Empire otherEmpire;
	private AgeTransform.RefreshTableItem<DiplomaticTerm> refreshTermLineDelegate;
	private GameObject selectionClient;
	#endregion
}
