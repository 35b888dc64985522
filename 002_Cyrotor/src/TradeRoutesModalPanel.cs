/*
 * Lists the trade routes of the bound empire in two tables: one row per known empire, and one row
 * per route leaving this empire. Those route rows can be narrowed to the empire picked in the
 * first table. BuildGuiTradeRoutes wraps every route of every major empire's cities into
 * GuiTradeRoute objects, and RefreshContent filters that shared list on each redraw. The list is
 * rebuilt when the panel is shown and when the client enters the main turn state, and the panel is
 * redrawn when the planning department reports a trade route change while visible. OnLoad must
 * create the row delegates and Bind must set the departments before RefreshContent runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class TradeRoutesModalPanel : GuiPlayerControllerModalPanel
{
    // Backing fields
    private Empire selectedEmpire;
    /// <summary>
    /// Accessed through the property of the same name, whose setter moves the TradeRouteChanged
    /// subscription whenever this field changes.
    /// </summary>
    private DepartmentOfPlanificationAndDevelopment departmentOfPlanificationAndDevelopment;

    // UI fields
    public Transform EmpireTradeRoutesLinePrefab;
    public Transform TradeRouteLinePrefab;
    public SortButtonsContainer EmpireTradeRoutesSortsContainer;
    public AgeTransform EmpiresTable;
    public AgeControlScrollView EmpiresScrollView;
    public SortButtonsContainer TradeRouteSortsContainer;
    public AgeTransform TradeRoutesTable;
    public AgeControlScrollView TradeRoutesScrollView;
    public TradeRoutesIncomeEnumerator TradeRoutesIncomeEnumerator;
    public AgePrimitiveLabel NoTradeRoutesLabel; // Label pop_up when has no trade routes to show total.

    // Private fields
    AgeTransform.RefreshTableItem<Empire> setupEmpireDelegate;
    /// <summary>
    /// Created in OnLoad; RefreshContent passes these to the tables, so a refresh before OnLoad
    /// would have no row callback.
    /// </summary>
    AgeTransform.RefreshTableItem<GuiTradeRoute> setupTradeRouteDelegate;
    /// <summary>
    /// Flat list of every major empire's routes, rebuilt from scratch by BuildGuiTradeRoutes; every
    /// query and filter in the panel reads from it.
    /// </summary>
    private List<GuiTradeRoute> allGuiTradeRoutes = new List<GuiTradeRoute>();
    /// <summary>
    /// Holds an entry for every city scanned, even one with no routes, because BuildGuiTradeRoutes
    /// adds the key before looping over its routes.
    /// </summary>
    private Dictionary<City, List<GuiTradeRoute>> guiTradeRoutesByOriginCity = new Dictionary<City, List<GuiTradeRoute>>();
    /// <summary>
    /// Only routes with a non-null InboundCity are indexed here, so a city appears as a key only
    /// once some route ends in it.
    /// </summary>
    private Dictionary<City, List<GuiTradeRoute>> guiTradeRoutesByDestinationCity = new Dictionary<City, List<GuiTradeRoute>>();
    /// <summary>
    /// Rebuilt on every RefreshContent; its last entry is always null, which stands for the neutral
    /// row.
    /// </summary>
    private List<Empire> knownEmpires = new List<Empire>();

    /// <summary>
    /// A route with no InboundCity never matches, even when destinationEmpire is null. A null
    /// originEmpire drops the origin filter, so (null, X) yields every route ending in X's cities
    /// from any empire.
    /// </summary>
    public IEnumerable<GuiTradeRoute> GetTradeRoutesFromTo(Empire originEmpire, Empire destinationEmpire)
    {
        IEnumerable<GuiTradeRoute> result = this.allGuiTradeRoutes.Where(guiRoute => guiRoute.InboundCity != null && guiRoute.InboundCity.Empire == destinationEmpire);
        if (originEmpire != null)
            result = result.Where(guiRoute => guiRoute.OutboundCity.Empire == originEmpire);
        return result;
    }

    /// <summary>
    /// Matches by membership in each route's TraversingEmpires, independent of origin or
    /// destination.
    /// </summary>
    public IEnumerable<GuiTradeRoute> GetTradeRoutesTraversing(Empire empire)
    {
        return this.allGuiTradeRoutes.Where(guiRoute => guiRoute.TraversingEmpires.Contains(empire));
    }

    #region GuiPlayerControllerModalPanel overrides

    public override void Bind(Empire empire)
    {
        base.Bind(empire);
        // Assigning through the property also subscribes to TradeRouteChanged on the new
        // department and unsubscribes from the previous one.
        this.DepartmentOfPlanificationAndDevelopment = this.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
        this.DepartmentOfTheInterior = this.Empire.GetAgency<DepartmentOfTheInterior>();
        this.DepartmentOfForeignAffairs = this.Empire.GetAgency<DepartmentOfForeignAffairs>();
        // Binding to the same empire as the panel keeps the totals shown by ShowTotal in step with
        // the tables.
        this.TradeRoutesIncomeEnumerator.Bind(empire);
    }

    public override void Unbind()
    {
        this.TradeRoutesIncomeEnumerator.Unbind();
        // Row contents are released before the route list is cleared, so no line keeps a wrapper
        // that is being dropped.
        this.UnbindEmpireTradeRoutesLines();
        this.UnbindTradeRouteLines();
        this.allGuiTradeRoutes.Clear();
        // Setting null through the property removes the TradeRouteChanged handler, so this panel
        // stops refreshing once unbound.
        this.DepartmentOfPlanificationAndDevelopment = null;
        this.DepartmentOfTheInterior = null;
        this.DepartmentOfForeignAffairs = null;

        base.Unbind();
    }

    public override void RefreshContent()
    {
        base.RefreshContent();

        // Only routes whose origin city belongs to this empire appear in the route table, whatever
        // empire is selected.
        List<GuiTradeRoute> guiTradeRoutesFromEmpire = this.allGuiTradeRoutes.Where(guiRoute => guiRoute.OutboundCity.Empire == this.Empire).ToList();
        if (this.SelectedEmpire != null)
            guiTradeRoutesFromEmpire = guiTradeRoutesFromEmpire.Where(guiRoute => guiRoute.InboundCity != null && guiRoute.InboundCity.Empire.Index == this.SelectedEmpire.Index).ToList();

        // Compute the known empires
        this.knownEmpires.Clear();
        // Only MajorEmpire instances count; minor empires never get a row of their own.
        IEnumerable<Empire> empires = ((Game)this.Game).Empires.Where((Empire empire) => empire is MajorEmpire);
        foreach (Empire empire in empires)
        {
            DiplomaticRelation diplomaticRelation = this.DepartmentOfForeignAffairs.GetDiplomaticRelation(empire);
            // An empire is listed only if a relation state exists and is neither Unknown nor Dead,
            // so unmet and eliminated empires are hidden.
            if (diplomaticRelation.State != null && diplomaticRelation.State.Name != DiplomaticRelationState.Names.Unknown && diplomaticRelation.State.Name != DiplomaticRelationState.Names.Dead)
                this.knownEmpires.Add(empire);
        }
        // The player's own empire and the null neutral entry are always appended, so the empire
        // table has at least two rows.
        this.knownEmpires.Add(this.Empire);
        this.knownEmpires.Add(null); // For the neutral empire

        // Update the empire lines
        this.UnbindEmpireTradeRoutesLines();
        // Height is reset before reserving rows so that ArrangeChildren recomputes it from the new
        // row count; the scroll view is then told to remeasure.
        this.EmpiresTable.Height = 0.0f;
        this.EmpiresTable.ReserveChildren(this.knownEmpires.Count, this.EmpireTradeRoutesLinePrefab, "Empire");
        this.EmpiresTable.RefreshChildrenIList(this.knownEmpires, this.setupEmpireDelegate, true, false);
        this.EmpiresTable.ArrangeChildren();
        this.EmpiresScrollView.OnPositionRecomputed();

        // Update the trade route lines
        this.UnbindTradeRouteLines();
        this.TradeRoutesTable.Height = 0.0f;
        this.TradeRoutesTable.ReserveChildren(guiTradeRoutesFromEmpire.Count, this.TradeRouteLinePrefab, "TradeRoute");
        this.TradeRoutesTable.RefreshChildrenIList(guiTradeRoutesFromEmpire, this.setupTradeRouteDelegate, true, false);
        this.TradeRoutesTable.ArrangeChildren();
        this.TradeRoutesScrollView.OnPositionRecomputed();

        // Total
        this.ShowTotal();

        // Sorting runs last, after the rows hold fresh content, and only when a SortedLinesTable
        // component is attached.
        var sortedTable = this.EmpiresTable.GetComponent<SortedLinesTable>();
        if (sortedTable != null)
            sortedTable.SortLines();
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        // Sort headers are attached from the line prefabs before the first refresh, so sorting can
        // use the rows that refresh creates.
        this.EmpireTradeRoutesSortsContainer.SetContent(this.EmpireTradeRoutesLinePrefab, "EmpireTradeRoutes");
        this.TradeRouteSortsContainer.SetContent(this.TradeRouteLinePrefab, "TradeRoute");
        // Routes are rebuilt on every show, so the tables reflect the current game state and not
        // the state at the last turn start.
        this.BuildGuiTradeRoutes();

        this.RefreshContent();
    }

    protected override IEnumerator OnHide(bool instant)
    {
        // If an empire was selected, clearing it triggers a RefreshContent through the property
        // setter before the rows are unbound below.
        this.SelectedEmpire = null;

        this.UnbindEmpireTradeRoutesLines();
        this.UnbindTradeRouteLines();

        this.EmpireTradeRoutesSortsContainer.UnsetContent();
        this.TradeRouteSortsContainer.UnsetContent();

        yield return base.OnHide(instant);
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();

        IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
        // Subscribes for the lifetime of the loaded game; OnUnloadGame removes the same handler.
        endTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
    }

    protected override void OnUnloadGame(Cyrotor.Unity.Game.IGame game)
    {
        IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
        endTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;

        base.OnUnloadGame(game);
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();

        this.setupEmpireDelegate = new AgeTransform.RefreshTableItem<Empire>(this.SetupEmpire);
        this.setupTradeRouteDelegate = new AgeTransform.RefreshTableItem<GuiTradeRoute>(this.SetupTradeRoute);
    }

    protected override void OnUnload()
    {
        this.setupTradeRouteDelegate = null;
        base.OnUnload();
    }
    #endregion

    #region Backing fields
    /// <summary>
    /// The setter unsubscribes from the old department before storing the new one and subscribes
    /// afterward, so at most one department's TradeRouteChanged reaches this panel.
    /// </summary>
    private DepartmentOfPlanificationAndDevelopment DepartmentOfPlanificationAndDevelopment
    {
        get { return this.departmentOfPlanificationAndDevelopment; }
        set
        {
            if (this.departmentOfPlanificationAndDevelopment != null)
                this.departmentOfPlanificationAndDevelopment.TradeRouteChanged -= this.DepartmentOfPlanificationAndDevelopment_TradeRouteChanged;
            this.departmentOfPlanificationAndDevelopment = value;
            if (this.departmentOfPlanificationAndDevelopment != null)
                this.departmentOfPlanificationAndDevelopment.TradeRouteChanged += this.DepartmentOfPlanificationAndDevelopment_TradeRouteChanged;
        }
    }

    private DepartmentOfTheInterior DepartmentOfTheInterior { get; set; }
    private DepartmentOfForeignAffairs DepartmentOfForeignAffairs { get; set; }

    /// <summary>
    /// Assigning the same empire again does nothing; any real change redraws both tables through
    /// OnEmpireSelected.
    /// </summary>
    private Empire SelectedEmpire
    {
        get { return this.selectedEmpire; }
        set
        {
            if (this.selectedEmpire != value)
            {
                this.selectedEmpire = value;
                this.OnEmpireSelected();
            }
        }
    }

    #endregion
    #region Event delegates
    private void DepartmentOfPlanificationAndDevelopment_TradeRouteChanged(object sender, TradeRouteChangedEventArgs e)
    {
        // Changes made while the panel is hidden are ignored here, because OnShow rebuilds and
        // refreshes anyway.
        if (this.IsVisible)
        {
            this.RefreshContent();
        }
    }

    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        // Wrappers are rebuilt only when entering the main turn state, since routes may have
        // changed during turn resolution.
        if (e.GameClientStateType.Name == "GameClientState_Turn_Main")
        {
            this.BuildGuiTradeRoutes();
            this.RefreshContent();
        }
    }

    #endregion
    #region UI Event delegates

    private void OnCancelCB(GameObject obj)
    {
        this.HandleCancelRequest();
    }

    private void OnEmpireSelected()
    {
        this.RefreshContent();
    }

    /// <summary>
    /// Switching a row on selects its empire and switching it off clears the selection;
    /// EnforceRadio then resets every toggle to match, so at most one stays on.
    /// </summary>
    private void OnToggleEmpireLine(EmpireTradeRoutesLine empireTradeRoutesLine)
    {
        if (empireTradeRoutesLine.SelectionToggle.State)
            this.SelectedEmpire = empireTradeRoutesLine.OtherEmpire;
        else
            this.SelectedEmpire = null;

        this.EnforceRadio();
    }

    #endregion
    #region Populate

    /// <summary>
    /// Walks every major empire's cities; each route yields one GuiTradeRoute, stored in the flat
    /// list, the origin index and, when it has an inbound city, the destination index.
    /// </summary>
    private void BuildGuiTradeRoutes()
    {
        this.allGuiTradeRoutes.Clear();
        this.guiTradeRoutesByOriginCity.Clear();
        this.guiTradeRoutesByDestinationCity.Clear();

        IEnumerable<Empire> empires = ((Game)this.Game).Empires.Where((Empire empire) => empire is MajorEmpire);
        foreach (Empire empire in empires)
        {
            DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
            foreach (City city in departmentOfTheInterior.Cities)
            {
                // Dictionary.Add throws on a repeated key, which is why all three collections are
                // cleared first.
                this.guiTradeRoutesByOriginCity.Add(city, new List<GuiTradeRoute>());
                for (int i = 0; i < city.TradeRoutes.Count; i++)
                {
                    GuiTradeRoute guiTradeRoute = new GuiTradeRoute(city, city.TradeRoutes[i]);
                    this.allGuiTradeRoutes.Add(guiTradeRoute);
                    this.guiTradeRoutesByOriginCity[city].Add(guiTradeRoute);

                    if (guiTradeRoute.InboundCity == null)
                        continue;

                    if (!this.guiTradeRoutesByDestinationCity.ContainsKey(guiTradeRoute.InboundCity))
                        this.guiTradeRoutesByDestinationCity.Add(guiTradeRoute.InboundCity, new List<GuiTradeRoute>());
                    this.guiTradeRoutesByDestinationCity[guiTradeRoute.InboundCity].Add(guiTradeRoute);
                }
            }
        }
    }

    /// <summary>
    /// With no selection every toggle is switched off; otherwise only the row whose OtherEmpire
    /// equals SelectedEmpire stays on.
    /// </summary>
    private void EnforceRadio()
    {
        for (int i = 0; i < this.EmpiresTable.GetChildren().Count; i++)
        {
            EmpireTradeRoutesLine line = this.EmpiresTable.GetChildren()[i].GetComponent<EmpireTradeRoutesLine>();
            if (this.SelectedEmpire != null)
                line.SelectionToggle.State = (line.OtherEmpire == this.SelectedEmpire);
            else
                line.SelectionToggle.State = false;
        }
    }

    /// <summary>
    /// Shows all the trade routes income/storage/culture+science
    /// </summary>
    private void ShowTotal()
    {
        // The check covers only this empire's own cities. If none has a trade route, the totals
        // are hidden and NoTradeRoutesLabel is shown instead.
        DepartmentOfTheInterior doi = this.Empire.GetAgency<DepartmentOfTheInterior>();

        bool foundTradeRoute = false;
        foreach(City city in doi.Cities)
        {
            if(city.TradeRoutes.Count > 0)
            {
                foundTradeRoute = true;
                break;
            }
        }
        if(foundTradeRoute == false)
        {
            this.TradeRoutesIncomeEnumerator.AgeTransform.Visible = false;
            this.NoTradeRoutesLabel.AgeTransform.Visible = true;
            return;
        }

        this.TradeRoutesIncomeEnumerator.AgeTransform.Visible = true;
        this.NoTradeRoutesLabel.AgeTransform.Visible = false;
        this.TradeRoutesIncomeEnumerator.ShowAllTradeRoutesIncome();
    }

    #endregion
    #region Refresh

    /// <summary>
    /// A null otherEmpire is the neutral entry appended by RefreshContent; it gets no route list.
    /// </summary>
    private void SetupEmpire(AgeTransform tableItem, Empire otherEmpire, int index)
    {
        EmpireTradeRoutesLine empireTradeRouteLine = tableItem.GetComponent<EmpireTradeRoutesLine>();
        if (empireTradeRouteLine == null)
        {
            Diagnostics.LogError("In the TradeRoutesModalPanel, trying to refresh a table item that is not a EmpireTradeRoutesLine");
            return;
        }

        if (otherEmpire != null)
        {
            // Passes only routes from this empire into otherEmpire's cities, using
            // GetTradeRoutesFromTo with a non-null origin.
            List<GuiTradeRoute> outboundGuiTradeRoutes = this.GetTradeRoutesFromTo(this.Empire, otherEmpire).ToList();
            empireTradeRouteLine.SetContent(this.Empire, otherEmpire, outboundGuiTradeRoutes, this);
        }
        else
            empireTradeRouteLine.SetContent(this.Empire, null, null, this);
    }

    private void SetupTradeRoute(AgeTransform tableItem, GuiTradeRoute guiTradeRoute, int index)
    {
        TradeRouteLine tradeRouteLine = tableItem.GetComponent<TradeRouteLine>();
        if (tradeRouteLine == null)
        {
            Diagnostics.LogError("In the TradeRoutesModalPanel, trying to refresh a table item that is not a TradeRouteLine");
            return;
        }

        tradeRouteLine.SetContent(this.Empire, guiTradeRoute);
    }

    /// <summary>
    /// Passing true presumably includes inactive children, so rows left over from an earlier,
    /// longer list are released too.
    /// </summary>
    private void UnbindEmpireTradeRoutesLines()
    {
        List<EmpireTradeRoutesLine> lines = this.EmpiresTable.GetChildren<EmpireTradeRoutesLine>(true);
        for (int i = 0; i < lines.Count; i++)
        {
            lines[i].UnsetContent();
        }
    }

    private void UnbindTradeRouteLines()
    {
        List<TradeRouteLine> lines = this.TradeRoutesTable.GetChildren<TradeRouteLine>(true);
        for (int i = 0; i < lines.Count; i++)
        {
            lines[i].UnsetContent();
        }
    }
    #endregion
}
