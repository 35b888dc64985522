/*
 * Lists the cities of other major empires that the player's empire can currently see, so the
 * player can pick one as an infiltration target or just browse them. OnShow binds the panel to the
 * player's empire. Binding builds one filter toggle per foreign major empire, plus an "all"
 * toggle, and subscribes to each empire's city and refresh events. RefreshContent then rebuilds
 * one line per visible city, and EnforceRadio keeps the shared EspionageCityLine.CurrentCity as
 * the single selection and prices it. OnLoad and OnLoadGame must run before OnShow, because Bind
 * and RefreshContent rely on the database, service and delegate they set.
 */
using Cyrotor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnityEngine;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public class ForeignCitiesModalPanel : GuiPlayerControllerModalPanel
{
    public const string LastSortString = "ZZZZZZZ";
    public Transform EspionnageCityLinePrefab;
    public AgeTransform ForeignCitiesTable;
    public AgeControlScrollView ForeignCitiesScrollview;
    public AgeTransform SelectButton;
    public AgeTransform CancelButton;
    public SortButtonsContainer SortsContainer;
    public AgePrimitiveLabel PanelTitle;
    public AgePrimitiveLabel InformationLabel;
    public AgePrimitiveLabel InflitrationCost;
    public AgeTransform EmpireFiltersContainer;
    public Transform EmpireFilterPrefab;

    /// <summary>
    /// Rebuilt by RefreshContent from the cities of shown empires that have at least one visible
    /// district; Unbind sets it to null.
    /// </summary>
    public List<City> FilteredCities { get; set; }
    /// <summary>
    /// Set by OnShow: true when no parameters are passed, which hides the select button, disables
    /// line toggles and makes OnSelectCB and OnSelectCity do nothing.
    /// </summary>
    public bool IsViewOnly { get; set; }

    /// <summary>
    /// Every MajorEmpire in the game except the bound one; Unbind walks this same list to detach
    /// handlers before clearing it.
    /// </summary>
    private List<Empire> foreignMajorEmpires = new List<Empire>();
    /// <summary>
    /// One entry per filter toggle, in order: a leading null that means "all empires", then
    /// foreignMajorEmpires; OnShow relies on child 0 being that null toggle.
    /// </summary>
    private List<Empire> filterEmpires = new List<Empire>();
    /// <summary>
    /// Empire.Index values whose cities RefreshContent lists; a count above one lights the "all"
    /// toggle, a count of exactly one lights the matching empire toggle.
    /// </summary>
    private List<int> empireIndexesToShow = new List<int>();
    /// <summary>
    /// GameObject passed as OnShow's first parameter; receives the chosen city by SendMessage.
    /// </summary>
    private GameObject selectionValidatedClient;
    /// <summary>
    /// Created in OnLoadGame and cleared in OnUnloadGame; RefreshContent passes it to build each
    /// city line.
    /// </summary>
    private AgeTransform.RefreshTableItem<City> refreshCityLineDelegate;

    DepartmentOfForeignAffairs departmentOfForeignAffairs;
    DepartmentOfTheTreasury departmentOfTheTreasury;

    private IVisibilityService visibilityService;
    /// <summary>
    /// Null until OnLoad; Bind dereferences it, so Bind needs OnLoad to have run.
    /// </summary>
    IDatabase<ResourceDefinition> resourceDatabase = null;
    /// <summary>
    /// Starts as the resource key and is replaced by the empire-specific name when the definition
    /// exists; only used to format the currency symbol.
    /// </summary>
    string infiltrationCostResourceName;

    /// <summary>
    /// Each call adds one handler pair per foreign empire and only Unbind removes them, so Bind and
    /// Unbind must alternate (OnShow and OnHide keep this pairing).
    /// </summary>
    public override void Bind(Empire observerEmpire)
    {
        base.Bind(observerEmpire);

        // Must be set before CreateEmpireFilters, which queries diplomatic relations both for the
        // default filter and while setting up each toggle.
        departmentOfForeignAffairs = this.Empire.GetAgency<DepartmentOfForeignAffairs>();
        departmentOfTheTreasury = this.Empire.GetAgency<DepartmentOfTheTreasury>();

        // Called without an argument, so the default filter becomes the first empire whose
        // relation is neither Unknown nor Dead; OnShow then overrides it with "all".
        this.CreateEmpireFilters();
        for (int empireIndex = 0; empireIndex < this.foreignMajorEmpires.Count; empireIndex++)
        {
            DepartmentOfTheInterior interior = this.foreignMajorEmpires[empireIndex].GetAgency<DepartmentOfTheInterior>();
            interior.CitiesCollectionChanged += new CollectionChangeEventHandler(this.ForeignCities_CitiesCollectionChanged);
            this.foreignMajorEmpires[empireIndex].Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Simulation_Refreshed);
        }
        
        infiltrationCostResourceName = DepartmentOfTheTreasury.Resources.InfiltrationCost;
        ResourceDefinition resourceDefinition;
        if (resourceDatabase.TryGetValue(DepartmentOfTheTreasury.Resources.InfiltrationCost, out resourceDefinition))
        {
            infiltrationCostResourceName = resourceDefinition.GetName(Empire);
        }
    }

    public delegate int CompareLine(EspionageCityLine l, EspionageCityLine r);

    /// <summary>
    /// Keeps at most one enabled toggle on by forcing each enabled toggle to match the static
    /// CurrentCity; disabled toggles keep whatever state they have. It then sets the information
    /// label, the cost label and the select button.
    /// </summary>
    public void EnforceRadio()
    {
        bool bHasSelected = false;
        bool bHasCities = false;

        for (int index = 0; index < ForeignCitiesTable.GetChildren().Count; index++)
        {
            AgeTransform ageChild = ForeignCitiesTable.GetChildren()[index];
            // A row counts as a listed city only when it is visible with alpha above zero, so
            // hidden rows left in the table don't hide the "no cities" message.
            if (!bHasCities && ageChild.Visible && ageChild.Alpha > 0)
            {
                bHasCities |= true;
            }

            EspionageCityLine cityLine = ageChild.GetComponent<EspionageCityLine>();
            if (cityLine.SelectionToggle.AgeTransform.Enable)
            {
                cityLine.SelectionToggle.State = (cityLine.City == EspionageCityLine.CurrentCity);
            }
            // Any row still on, enabled or not, keeps CurrentCity alive.
            if (cityLine.SelectionToggle.State)
            {
                bHasSelected |= true;
            }
        }

        // If no row is on, the selected city is no longer listed (for example it left sight or was
        // filtered out), so the stale selection is dropped.
        if (!bHasSelected)
        {
            EspionageCityLine.CurrentCity = null;
        }

        if (this.InformationLabel != null)
        {
            if (bHasCities)
            {
                this.InformationLabel.AgeTransform.Visible = false;
            }
            else
            {
                this.InformationLabel.AgeTransform.Visible = true;
            }
        }

        // Covers both the empty list and the empty selection: the cost is hidden and the button is
        // disabled with an explanatory tooltip.
        if (!bHasCities || EspionageCityLine.CurrentCity == null)
        {
            InflitrationCost.AgeTransform.Visible = false;
            SelectButton.Enable = false;
            SelectButton.AgeTooltip.Content = "%EspionageSelectNoSelectionDescription";
        }
        else
        {
            InflitrationCost.AgeTransform.Visible = true;
            // The cost is priced for the current city and checked against the treasury under the
            // InfiltrationCost resource.
            float infiltrationCost = DepartmentOfIntelligence.ComputeInfiltrationCost(Empire, EspionageCityLine.CurrentCity);
            bool hasEnoughMoney = departmentOfTheTreasury.CanAfford(infiltrationCost, DepartmentOfTheTreasury.Resources.InfiltrationCost);
            if (hasEnoughMoney)
            {
                this.InflitrationCost.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%EspionageInfiltrationCostFormat"), GuiFormater.FormatGui(infiltrationCost, false, true, false, 0) + GuiService.FormatSymbol(infiltrationCostResourceName));
                SelectButton.AgeTooltip.Content = "%EspionageSelectOkDescription";
            }
            else
            {
                // Same text as the affordable branch, but with the "#DD3030#" prefix ahead of the
                // amount to set the unaffordable cost apart.
                this.InflitrationCost.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%EspionageInfiltrationCostFormat"), "#DD3030#" + GuiFormater.FormatGui(infiltrationCost, false, true, false, 0) + GuiService.FormatSymbol(infiltrationCostResourceName));
                SelectButton.AgeTooltip.Content = "%EspionageSelectMissingCostDescription";
            }
            SelectButton.Enable = hasEnoughMoney;
        }
    }

    /// <summary>
    /// Runs in three steps: gather visible cities of the filtered empires, reset and rebind the
    /// table lines, then reapply the single selection and sort.
    /// </summary>
    public override void RefreshContent()
    {
        base.RefreshContent();

        if (foreignMajorEmpires != null)
        {
            // Fill possible city list
            if (FilteredCities == null)
            {
                FilteredCities = new List<City>();
            }
            else
            {
                FilteredCities.Clear();
            }
            for (int indexEmpire = 0; indexEmpire < this.foreignMajorEmpires.Count; indexEmpire++)
            {
                // Only empires whose Index is in the current filter contribute cities.
                if (empireIndexesToShow.Contains(foreignMajorEmpires[indexEmpire].Index))
                {
                    DepartmentOfTheInterior doti = foreignMajorEmpires[indexEmpire].GetAgency<DepartmentOfTheInterior>();
                    for (int indexCity = 0; indexCity < doti.Cities.Count; indexCity++)
                    {
                        City city = doti.Cities[indexCity];
                        // A city is listed as soon as any one district's world position is visible
                        // to the player's empire bits; the break skips its remaining districts,
                        // and Contains prevents a duplicate entry.
                        for (int indexDistrict = 0; indexDistrict < city.Districts.Count; indexDistrict++)
                        {
                            // Test if one district is visible
                            if (visibilityService.IsWorldPositionVisible(city.Districts[indexDistrict].WorldPosition, this.PlayerController.Empire.Bits))
                            {
                                if (!FilteredCities.Contains(city))
                                {
                                    FilteredCities.Add(city);
                                }
                                break;
                            }
                        }
                    }
                }
            }

            // Clear lines
            List<EspionageCityLine> childrenToPreserve = ForeignCitiesTable.GetChildren<EspionageCityLine>(true);
            // Every existing line is untoggled and unbound first, so a reused row carries neither
            // its old city nor a selection into the rebuild.
            for (int indexChildren = 0; indexChildren < childrenToPreserve.Count; indexChildren++)
            {
                childrenToPreserve[indexChildren].SelectionToggle.State = false;
                childrenToPreserve[indexChildren].Unbind();
            }

            // Recreate lines
            ForeignCitiesTable.Height = 0;
            ForeignCitiesTable.ReserveChildren(FilteredCities.Count, EspionnageCityLinePrefab, "EspionageCityLine");
            // Calls RefreshCityLine once per city in FilteredCities.
            ForeignCitiesTable.RefreshChildrenIList(FilteredCities, refreshCityLineDelegate, true, false);
            ForeignCitiesTable.ArrangeChildren();
            ForeignCitiesScrollview.OnPositionRecomputed();

            // All toggles were cleared above, so this lights CurrentCity's line again if it is
            // still listed and otherwise clears CurrentCity.
            EnforceRadio();

            SortedLinesTable table = ForeignCitiesTable.GetComponent<SortedLinesTable>();
            if (table != null)
            {
                table.SortLines();
            }
        }
    }


    /// <summary>
    /// Reverses Bind. Handlers are removed with new delegate instances, which works because C#
    /// delegate equality compares target and method.
    /// </summary>
    public override void Unbind()
    {
        // Release selections
        List<EspionageCityLine> childrenToPreserve = ForeignCitiesTable.GetChildren<EspionageCityLine>(true);
        for (int indexChildren = 0; indexChildren < childrenToPreserve.Count; indexChildren++)
        {
            childrenToPreserve[indexChildren].SelectionToggle.State = false;
            childrenToPreserve[indexChildren].Unbind();
        }

        // CurrentCity is static and shared by all lines, so it is cleared to keep a city from one
        // showing out of the next.
        EspionageCityLine.CurrentCity = null;

        // Release infiltration targets
        if (FilteredCities != null)
        {
            FilteredCities.Clear();
            FilteredCities = null;
        }

        // Detach empire from refresh messages
        if (foreignMajorEmpires != null)
        {
            for (int empireIndex = 0; empireIndex < this.foreignMajorEmpires.Count; empireIndex++)
            {
                DepartmentOfTheInterior interior = this.foreignMajorEmpires[empireIndex].GetAgency<DepartmentOfTheInterior>();
                interior.CitiesCollectionChanged -= new CollectionChangeEventHandler(this.ForeignCities_CitiesCollectionChanged);
                this.foreignMajorEmpires[empireIndex].Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Simulation_Refreshed);
            }
            this.foreignMajorEmpires.Clear();
        }

        departmentOfTheTreasury = null;
        departmentOfForeignAffairs = null;

        base.Unbind();
    }

    /// <summary>
    /// The visibility handler added in OnShow is removed here, so show and hide must pair up just
    /// like Bind and Unbind.
    /// </summary>
    protected override IEnumerator OnHide(bool instant)
    {
        this.Unbind();

        // Release event handler
        if (visibilityService != null)
        {
            visibilityService.VisibilityRefreshed -= VisibilityService_VisibilityRefreshed;
        }

        SortsContainer.UnsetContent();

        yield return base.OnHide(instant);
    }

    /// <summary>
    /// Loads the resource database that Bind reads to name the infiltration cost resource.
    /// </summary>
    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        resourceDatabase = Databases.GetDatabase<ResourceDefinition>(false);
    }

    /// <summary>
    /// The visibility service and the line delegate are per game, so they are fetched when a game
    /// loads, before any OnShow.
    /// </summary>
    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();

        IGameService gameService = Services.GetService<IGameService>();
        this.visibilityService = gameService.Game.Services.GetService<IVisibilityService>();

        // create delegate
        refreshCityLineDelegate = RefreshCityLine;
    }

    /// <summary>
    /// Binds, applies the "all" filter (child 0), picks the mode from the parameters and then
    /// refreshes again. The first refresh, inside OnToggleEmpireFilter, runs before IsViewOnly is
    /// set, so the final refresh is what gives the lines the right enabling for this mode.
    /// </summary>
    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        Empire observerEmpire = this.PlayerController.Empire as Empire;
        this.Bind(observerEmpire);

        this.OnToggleEmpireFilter(this.EmpireFiltersContainer.GetChildren()[0].GetComponent<EmpireFilterToggle>());
        EspionageCityLine.CurrentCity = null;
        selectionValidatedClient = null;

        if (parameters.Length > 0)
        {
            IsViewOnly = false;
            SelectButton.Visible = true;
            PanelTitle.Text = "%EspionageCityListTitle";
            selectionValidatedClient = parameters[0] as GameObject;
        }
        else
        {
            IsViewOnly = true;
            SelectButton.Visible = false;
            PanelTitle.Text = "%EspionageCityListViewOnlyTitle";
        }
        // Stays disabled until EnforceRadio finds an affordable selection.
        SelectButton.Enable = false;

        visibilityService.VisibilityRefreshed += VisibilityService_VisibilityRefreshed;

        SortsContainer.SetContent(EspionnageCityLinePrefab, "EspionageCity", null);

        this.RefreshContent();
    }

    protected override void OnUnload()
    {
        base.OnUnload();
        resourceDatabase = null;
    }

    /// <summary>
    /// Hiding instantly runs OnHide, and with it Unbind, while the rows and services still exist;
    /// only then are the children destroyed and the references dropped.
    /// </summary>
    protected override void OnUnloadGame(IGame game)
    {
        this.Hide(true);

        EmpireFiltersContainer.DestroyAllChildren();
        ForeignCitiesTable.DestroyAllChildren();

        refreshCityLineDelegate = null;

        if (visibilityService != null)
        {
            visibilityService = null;
        }

        base.OnUnloadGame(game);
    }
    
    /// <summary>
    /// With empiresToSelect, the filter becomes their indices. Otherwise, when there are foreign
    /// empires, it becomes the first one with a known, living relation; if there is none, the
    /// filter is left empty and no city is listed. With no foreign empires, the previous filter is
    /// kept.
    /// </summary>
    private void CreateEmpireFilters(List<Empire> empiresToSelect = null)
    {
        // Get all major empire
        this.foreignMajorEmpires.Clear();
        Game game = this.Game as Game;
        for (int empireIndex = 0; empireIndex < game.Empires.Length; empireIndex++)
        {
            MajorEmpire foreignMajorEmpire = game.Empires[empireIndex] as MajorEmpire;
            // The cast leaves out every non-major empire, and the comparison leaves out the bound
            // empire.
            if (foreignMajorEmpire != null && this.Empire != foreignMajorEmpire)
            {
                this.foreignMajorEmpires.Add(foreignMajorEmpire);
            }
        }

        // Fill the list of empires
        this.filterEmpires.Clear();
        this.filterEmpires.Add(null); // Null filter on all empires
        this.filterEmpires.AddRange(this.foreignMajorEmpires);
        
        this.EmpireFiltersContainer.ReserveChildren(this.filterEmpires.Count, EmpireFilterPrefab, "EmpireFilterToggle");
        this.EmpireFiltersContainer.RefreshChildrenIList(this.filterEmpires, new AgeTransform.RefreshTableItem<Empire>(this.SetupEmpireFilterToggle), true, false);
        this.EmpireFiltersContainer.ArrangeChildren();

        // Default filter
        if (empiresToSelect != null)
        {
            this.empireIndexesToShow = empiresToSelect.Select(empire => empire.Index).ToList();
        }
        else if (foreignMajorEmpires.Count > 0)
        {
            this.empireIndexesToShow.Clear();

            // Show only first enabled empire 
            for (int indexEmpire = 0; indexEmpire < this.foreignMajorEmpires.Count; indexEmpire++)
            {
                DiplomaticRelation diplomaticRelation = this.departmentOfForeignAffairs.GetDiplomaticRelation(foreignMajorEmpires[indexEmpire]);
                // Uses the same test that SetupEmpireFilterToggle uses to mark a toggle unknown,
                // so the default never lands on a disabled toggle.
                if (diplomaticRelation != null && diplomaticRelation.State != null && diplomaticRelation.State.Name != DiplomaticRelationState.Names.Unknown && diplomaticRelation.State.Name != DiplomaticRelationState.Names.Dead)
                {
                    empireIndexesToShow.Add(this.foreignMajorEmpires[indexEmpire].Index);
                    break;
                }
            }
        }

        this.RefreshEmpireFiltersStates();
    }

    /// <summary>
    /// Rebuilds the list, then forces the button off even if EnforceRadio had just enabled it,
    /// until the player selects again.
    /// </summary>
    private void ForeignCities_CitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        RefreshContent();
        SelectButton.Enable = false;
    }

    private void OnCancelCB(GameObject obj)
    {
        HandleCancelRequest();
    }

    /// <summary>
    /// Double-clicking a line acts like pressing the select button.
    /// </summary>
    private void OnDoubleClickCityLine()
    {
        OnSelectCB(null);
    }

    /// <summary>
    /// SendMessage calls OnForeignCitySelected on the client's components with CurrentCity; hiding
    /// then unbinds the panel.
    /// </summary>
    private void OnSelectCB(GameObject obj)
    {
        if (!IsViewOnly)
        {
            selectionValidatedClient.SendMessage("OnForeignCitySelected", EspionageCityLine.CurrentCity);
            Hide(false);
        }
    }

    private void OnSelectCity()
    {
        if (!IsViewOnly)
        {
            EnforceRadio();
        }
    }

    /// <summary>
    /// An empire toggle shows only that empire's cities, while the null toggle shows every foreign
    /// major empire; a null argument changes nothing.
    /// </summary>
    private void OnToggleEmpireFilter(EmpireFilterToggle empireFilterToggle)
    {
        if (empireFilterToggle == null)
        {
            return;
        }

        this.empireIndexesToShow.Clear();

        // If null, add all empires
        if (empireFilterToggle.Empire != null)
        {
            this.empireIndexesToShow.Add(empireFilterToggle.Empire.Index);
        }
        else
        {
            foreach (Empire empire in this.foreignMajorEmpires)
            {
                this.empireIndexesToShow.Add(empire.Index);
            }
        }

        // Recompute toggles states
        this.RefreshEmpireFiltersStates();
        this.RefreshContent();
    }

    /// <summary>
    /// Example: with three foreign empires, "all" gives a count of 3, so only the null toggle is
    /// on; choosing one empire gives a count of 1, so only its toggle is on. With a single foreign
    /// empire, "all" gives a count of 1, so that empire's toggle lights instead.
    /// </summary>
    private void RefreshEmpireFiltersStates()
    {
        List<EmpireFilterToggle> childrenToPreserve = this.EmpireFiltersContainer.GetChildren<EmpireFilterToggle>(true);
        for (int index = 0; index < childrenToPreserve.Count; index++)
        {
            if (childrenToPreserve[index].Empire != null)
            {
                childrenToPreserve[index].Toggle.State = this.empireIndexesToShow.Contains(childrenToPreserve[index].Empire.Index) && this.empireIndexesToShow.Count == 1;
            }
            else
            {
                childrenToPreserve[index].Toggle.State = this.empireIndexesToShow.Count > 1;
            }
        }
    }

    /// <summary>
    /// Empire toggles with no relation, an Unknown relation or a Dead one are marked unknown and
    /// disabled so they cannot be chosen; the null "all" row is left enabled.
    /// </summary>
    private void SetupEmpireFilterToggle(AgeTransform tableItem, Empire empire, int index)
    {
        EmpireFilterToggle empireFilter = tableItem.GetComponent<EmpireFilterToggle>();
        if (empire == null) // Null empire for don't filter mode
        {
            empireFilter.SetContent(null, this.Empire, base.gameObject, false);

            AgeTooltip ageTooltip = empireFilter.Toggle.AgeTransform.AgeTooltip;
            if (ageTooltip != null)
            {
                ageTooltip.Content = "%EspionageCityListAllFilterDescription";
            }
        }
        else
        {
            bool unknown = false;

            DiplomaticRelation diplomaticRelation = this.departmentOfForeignAffairs.GetDiplomaticRelation(empire);
            if (diplomaticRelation == null || diplomaticRelation.State == null || diplomaticRelation.State.Name == DiplomaticRelationState.Names.Unknown || diplomaticRelation.State.Name == DiplomaticRelationState.Names.Dead)
            {
                unknown = true;
            }
            empireFilter.SetContent(empire, this.Empire, base.gameObject, unknown);
            empireFilter.Toggle.AgeTransform.Enable = (!unknown);

            AgeTooltip ageTooltip = empireFilter.Toggle.AgeTransform.AgeTooltip;
            if (ageTooltip != null)
            {
                if (unknown == false)
                {
                    ageTooltip.Content = "%EspionageCityListEmpireFilterDescription";
                }
                else
                {
                    ageTooltip.Content = "%EspionageCityListUnknownEmpireFilterDescription";
                }
            }
        }
    }
    
    private void Simulation_Refreshed(object sender){
        this.RefreshContent();
    }

    /// <summary>
    /// In view-only mode a row is enabled and its toggle disabled. In select mode the row's Enable
    /// equals cityLine.ReadOnly and the toggle is enabled.
    /// </summary>
    private void RefreshCityLine(AgeTransform tableitem, City city, int index)
    {
        tableitem.StartNewMesh |= true;

        EspionageCityLine cityLine = tableitem.GetComponent<EspionageCityLine>();
        cityLine.Bind(city, this.Empire, base.gameObject);
        cityLine.RefreshContent();

        if (IsViewOnly)
        {
            cityLine.AgeTransform.Enable = true;
            cityLine.SelectionToggle.AgeTransform.Enable = false;
        }
        else
        {
            cityLine.AgeTransform.Enable = cityLine.ReadOnly;
            cityLine.SelectionToggle.AgeTransform.Enable = true;
        }
        // Contextual help
        if (!cityLine.ReadOnly && cityLine.TooltipDummy.AgeTooltip != null && !IsViewOnly)
        {
            cityLine.TooltipDummy.Visible = true;
            if (cityLine.Failures.Count > 0)
            {
                cityLine.TooltipDummy.AgeTooltip.Content = "%Espionage" + (string)cityLine.Failures[0] + "Description";
                if (cityLine.Failures[0] == "InfiltrationTargetFailure_NotAffordable")
                {
                    float infiltrationCost = DepartmentOfIntelligence.ComputeInfiltrationCost(Empire, city);
                    cityLine.TooltipDummy.AgeTooltip.Content = string.Format(AgeLocalizer.Instance.LocalizeString("%EspionageInfiltrationTargetFailure_NotAffordableFormat"), GuiFormater.FormatGui(infiltrationCost, false, true, false, 0) + GuiService.FormatSymbol(infiltrationCostResourceName));
                }
            }
            else
            {
                cityLine.TooltipDummy.AgeTooltip.Content = "%UnknownDescription";
            }
        }
        else
        {
            cityLine.TooltipDummy.Visible = false;
            cityLine.TooltipDummy.AgeTooltip.Content = null;
        }
    }

    /// <summary>
    /// Refreshes only for this panel's own empire and only while the panel is shown.
    /// </summary>
    private void VisibilityService_VisibilityRefreshed(object sender, VisibilityRefreshedEventArgs args)
    {
        if (args.Empire == Empire && this.IsVisible)
        {
            this.RefreshContent();
        }
    }
}
