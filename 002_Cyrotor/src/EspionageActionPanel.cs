/*
 * Lists espionage actions a spying empire can take against a city, in two tables: actions on the
 * empire and actions on the city. On game load, each InfiltrationAction in the database whose
 * category matches one of the two is sorted into its list, grouped by FirstName and ordered by
 * Level within each group. Bind attaches the observer, its treasury and the matching spied
 * garrison to handlers that only set NeedRefresh. RefreshContent then recomputes each group's
 * availability from the floored infiltration level and rebuilds both tables. Clicking an action
 * asks for confirmation, then either opens the action's selection panel or executes it, with rows
 * disabled while its ticket is pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

public class EspionageActionPanel : GuiPanel
{
    public AgeTransform EmpireActionsGroup;

    public AgeControlScrollView EmpireActionsScrollview;

    public AgeTransform EmpireActionsTable;

    public AgeControlScrollView CityActionsScrollview;

    public AgeTransform CityActionsGroup;

    public AgeTransform CityActionsTable;

    public Transform EspionageActionItemPrefab;

    public AgePrimitiveLabel EmpireNoSpySelected;

    public AgePrimitiveLabel CityNoSpySelected;

    /// <summary>
    /// Built in UpdateInfiltrationGroups during OnLoadGame and cleared in OnUnloadGame;
    /// RefreshContent only refreshes these groups and never rebuilds them.
    /// </summary>
    readonly List<GuiInfiltrationActionGroup> empireInfiltrationActionGroups = new List<GuiInfiltrationActionGroup>();

    readonly List<GuiInfiltrationActionGroup> cityInfiltrationActionGroups = new List<GuiInfiltrationActionGroup>();

    IPlayerControllerRepositoryService playerControllerRepository;

    /// <summary>
    /// Non-null between an Execute call and its response; while it is set, RefreshChild disables
    /// every row.
    /// </summary>
    Ticket pendingExecution;

    DepartmentOfTheTreasury departmentOfTheTreasury;

    /// <summary>
    /// Action picked by OnAction and kept so the confirmation callback and
    /// ExecuteActionWithParameters know what to run.
    /// </summary>
    InfiltrationAction infiltrationAction;

    string temp;

    public Unit ActiveSpy { get; private set; }

    public Empire Observer { get; private set; }

    public City TargetedCity { get; private set; }

    InterpreterContext InterpreterContext { get; set; }

    public void Bind(City targetedCity, Unit spy, Empire observer)
    {
        // Unbind is triggered by Observer alone, so a previous binding's handlers are detached
        // before new ones attach.
        if (this.Observer != null)
        {
            this.Unbind();
        }
        this.TargetedCity = targetedCity;
        this.ActiveSpy = spy;
        this.Observer = observer;
        // With either the observer or the city missing, the panel keeps the references but
        // attaches no handlers and builds no interpreter context.
        if (this.Observer != null && this.TargetedCity != null)
        {
            this.Observer.Refreshed += this.OnObserverRefreshed;
            this.departmentOfTheTreasury = this.Observer.GetAgency<DepartmentOfTheTreasury>();
            this.departmentOfTheTreasury.ResourcePropertyChange += this.DepartmentOfTheTreasury_ResourcePropertyChange;
            this.InterpreterContext = InfiltrationAction.CreateContext(Observer, TargetedCity.GUID);
            DepartmentOfIntelligence departmentOfIntelligence = Observer.GetAgency<DepartmentOfIntelligence>();
            if (departmentOfIntelligence != null)
            {
                // The spied garrison is matched to the city by GUID. Without one, no garrison
                // handler is attached and RefreshContent falls back to level zero.
                SpiedGarrison spiedGarrison = departmentOfIntelligence.SpiedGarrisons.FirstOrDefault((SpiedGarrison garrison) => garrison.GUID == this.TargetedCity.GUID);
                if (spiedGarrison != null)
                {
                    spiedGarrison.Refreshed += this.OnSpiedGarrisonRefreshed;
                }
            }
        }
    }

    public void EnableInteraction(bool allowedInteraction)
    {
        this.EmpireActionsGroup.Enable = allowedInteraction;
        this.EmpireActionsGroup.Alpha = ((!allowedInteraction) ? 0.5f : 1f);
        this.CityActionsGroup.Enable = allowedInteraction;
        this.CityActionsGroup.Alpha = ((!allowedInteraction) ? 0.5f : 1f);
        // Closes an open confirmation so a prompt raised earlier cannot be answered while
        // interaction is off.
        if (!allowedInteraction && MessagePanel.Instance.IsVisible)
        {
            MessagePanel.Instance.Hide(false);
        }
    }

    /// <summary>
    /// Runs the action stored by OnAction, passing the given element as an extra argument, unlike
    /// the argument-free Execute in OnConfirmAction. With no stored action it does nothing.
    /// </summary>
    public void ExecuteActionWithParameters(ConstructibleElement parameters)
    {
        if (this.infiltrationAction != null)
        {
            this.infiltrationAction.Execute(this.TargetedCity, this.playerControllerRepository.ActivePlayerController, out this.pendingExecution, this.OnActionExecutionResponse, new object[]
            {
                parameters
            });
        }
    }

    public override void RefreshContent()
    {
        base.RefreshContent();
        // refreshTables ends up true on both branches, so the tables are always rebuilt and the no-spy
        // dimming set above is always overridden.
        bool refreshTables = false;
        if (this.ActiveSpy == null)
        {
            base.AgeTransform.Alpha = 0.5f;
            this.EmpireNoSpySelected.AgeTransform.Visible = true;
            this.CityNoSpySelected.AgeTransform.Visible = true;
            refreshTables = true;
            // Without a spy, the active player's empire is borrowed as Observer so availability
            // can still be computed. A plain context is built only if none is left from an earlier
            // binding.
            if (this.Observer == null && this.playerControllerRepository != null && this.playerControllerRepository.ActivePlayerController != null && this.playerControllerRepository.ActivePlayerController.Empire != null)
            {
                this.Observer = (this.playerControllerRepository.ActivePlayerController.Empire as Empire);
                if (this.InterpreterContext == null)
                {
                    this.InterpreterContext = new InterpreterContext(this.Observer);
                }
            }
        }
        else
        {
            refreshTables = true;
        }
        if (refreshTables)
        {
            base.AgeTransform.Alpha = 1f;
            this.EmpireNoSpySelected.AgeTransform.Visible = false;
            this.CityNoSpySelected.AgeTransform.Visible = false;
            IDatabase<InfiltrationAction> database = Databases.GetDatabase<InfiltrationAction>(false);
            if (database != null)
            {
                int infiltrationLevel = 0;
                if (this.Observer != null && this.TargetedCity != null)
                {
                    DepartmentOfIntelligence departmentOfIntelligence = this.Observer.GetAgency<DepartmentOfIntelligence>();
                    if (departmentOfIntelligence != null)
                    {
                        SpiedGarrison spiedGarrison = departmentOfIntelligence.SpiedGarrisons.FirstOrDefault((SpiedGarrison garrison) => garrison.GUID == this.TargetedCity.GUID);
                        if (spiedGarrison != null)
                        {
                            // The value is floored so a fractional property rounds down; for
                            // example, 2.7 becomes level 2. A missing observer, city, intelligence
                            // agency or garrison leaves the level at 0.
                            infiltrationLevel = (int)Math.Floor(spiedGarrison.GetPropertyValue(SimulationProperties.InfiltrateLevel));
                        }
                    }
                }
                // Availability is refreshed before the rows, so RefreshChild reads each group
                // already updated for the current level and treasury.
                this.UpdateCanExecuteOnGroups(this.empireInfiltrationActionGroups, infiltrationLevel, this.InterpreterContext);
                // The table's height is reset, one row is reserved per group, rows are filled
                // through RefreshChild and arranged, and the scroll view returns to the top; the
                // city table below follows the same steps.
                this.EmpireActionsTable.Height = 0f;
                this.EmpireActionsTable.ReserveChildren(this.empireInfiltrationActionGroups.Count, this.EspionageActionItemPrefab, "Action");
                this.EmpireActionsTable.RefreshChildrenIList(this.empireInfiltrationActionGroups, new AgeTransform.RefreshTableItem<GuiInfiltrationActionGroup>(this.RefreshChild), true, false);
                this.EmpireActionsTable.ArrangeChildren();
                this.EmpireActionsScrollview.ResetUp();
                this.UpdateCanExecuteOnGroups(this.cityInfiltrationActionGroups, infiltrationLevel, this.InterpreterContext);
                this.CityActionsTable.Height = 0f;
                this.CityActionsTable.ReserveChildren(this.cityInfiltrationActionGroups.Count, this.EspionageActionItemPrefab, "Action");
                this.CityActionsTable.RefreshChildrenIList(this.cityInfiltrationActionGroups, new AgeTransform.RefreshTableItem<GuiInfiltrationActionGroup>(this.RefreshChild), true, false);
                this.CityActionsTable.ArrangeChildren();
                this.CityActionsScrollview.ResetUp();
            }
        }
        // The borrowed observer is dropped again, because Bind and Unbind take a non-null Observer
        // to mean handlers are attached.
        if (this.ActiveSpy == null)
        {
            this.Observer = null;
        }
    }

    public void Unbind()
    {
        // Handlers are detached in the reverse order of Bind. The garrison is looked up again by
        // the city's GUID, since no reference to it is kept.
        if (this.Observer != null)
        {
            DepartmentOfIntelligence departmentOfIntelligence = this.Observer.GetAgency<DepartmentOfIntelligence>();
            if (departmentOfIntelligence != null)
            {
                SpiedGarrison spiedGarrison = departmentOfIntelligence.SpiedGarrisons.FirstOrDefault((SpiedGarrison garrison) => garrison.GUID == this.TargetedCity.GUID);
                if (spiedGarrison != null)
                {
                    spiedGarrison.Refreshed -= this.OnSpiedGarrisonRefreshed;
                }
            }
            this.departmentOfTheTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
            this.departmentOfTheTreasury = null;
            this.Observer.Refreshed -= this.OnObserverRefreshed;
            this.Observer = null;
        }
        this.ActiveSpy = null;
        this.TargetedCity = null;
        this.InterpreterContext = null;
        // A selection-based action may have its modal panel open, so that panel is hidden before
        // the action is forgotten.
        if (this.infiltrationAction is IInfiltrationActionWithSelection)
        {
            base.GuiService.Hide((this.infiltrationAction as IInfiltrationActionWithSelection).ModalPanelType);
        }
        this.infiltrationAction = null;
    }

    void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
    {
        // Like the other event handlers, this only marks the panel for refresh instead of
        // rebuilding the tables at once.
        NeedRefresh = true;
    }

    protected override IEnumerator OnHide(bool instant)
    {
        // Clearing the flag and the ticket before unbinding means a hidden panel has no queued
        // refresh, and rows will not start disabled on the next show.
        NeedRefresh = false;
        pendingExecution = null;
        this.Unbind();
        yield return base.OnHide(instant);
        yield break;
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        // Switched on once at load; the rest of the class requests refreshes by setting
        // NeedRefresh rather than calling RefreshContent directly.
        UseRefreshLoop = true;
        yield break;
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        this.playerControllerRepository = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
        // The action groups are built only here, after the base load; until then both lists are
        // empty and the tables show no rows.
        UpdateInfiltrationGroups();
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        NeedRefresh = true;
    }

    protected override void OnUnloadGame(IGame game)
    {
        Hide(true);
        this.Unbind();
        this.CityActionsTable.DestroyAllChildren();
        this.playerControllerRepository = null;
        base.OnUnloadGame(game);
        // The groups are cleared so the next OnLoadGame can rebuild them. Because
        // AssignActionToCategory appends, skipping this would list each action a second time.
        empireInfiltrationActionGroups.Clear();
        cityInfiltrationActionGroups.Clear();
    }

    void OnAction(GameObject obj)
    {
        if (this.playerControllerRepository == null)
        {
            return;
        }
        AgeControlButton button = obj.GetComponent<AgeControlButton>();
        if (button != null && button.OnActivateDataObject != null)
        {
            this.infiltrationAction = (button.OnActivateDataObject as InfiltrationAction);
            if (this.infiltrationAction != null)
            {
                // The EspionageActionItem sits on the button's parent, and its title and cost fill
                // the localized confirmation text.
                EspionageActionItem espionageActionItem = button.AgeTransform.GetParent().GetComponent<EspionageActionItem>();
                if (espionageActionItem != null)
                {
                    this.temp = string.Format(AgeLocalizer.Instance.LocalizeString("%EspionageActionConfirmActivation"), AgeLocalizer.Instance.LocalizeString(espionageActionItem.ActionTitle.Text), espionageActionItem.ActionCost.Text);
                    MessagePanel.Instance.Show(this.temp, "%Confirmation", MessagePanelButtons.YesNo, OnConfirmAction);
                }
            }
        }
    }

    void OnConfirmAction(object sender, MessagePanelResultEventArgs e)
    {
        // Only Yes proceeds. Actions that need a selection open their modal panel with this panel,
        // the city and the action. Other actions execute at once, and the requested refresh
        // disables rows while the ticket is pending.
        if (e.Result == MessagePanelResult.Yes)
        {
            if (this.infiltrationAction is IInfiltrationActionWithSelection)
            {
                base.GuiService.Show((this.infiltrationAction as IInfiltrationActionWithSelection).ModalPanelType, new object[]
                {
                    this.gameObject,
                    this.TargetedCity,
                    this.infiltrationAction
                });
            }
            else
            {
                this.infiltrationAction.Execute(this.TargetedCity, this.playerControllerRepository.ActivePlayerController, out this.pendingExecution, this.OnActionExecutionResponse);
                NeedRefresh = true;
            }
        }
    }

    void OnActionExecutionResponse(object sender, TicketRaisedEventArgs args)
    {
        // Clearing the ticket before the refresh re-enables the rows that RefreshChild disabled
        // while waiting.
        this.pendingExecution = null;
        NeedRefresh = true;
    }

    void OnObserverRefreshed(object sender)
    {
        NeedRefresh = true;
    }

    void OnSpiedGarrisonRefreshed(object sender)
    {
        NeedRefresh = true;
    }

    void RefreshChild(AgeTransform tableItem, GuiInfiltrationActionGroup group, int index)
    {
        EspionageActionItem espionageActionItem = tableItem.GetComponent<EspionageActionItem>();
        if (espionageActionItem != null)
        {
            espionageActionItem.AgeTransform.AgeTooltip.Anchor = espionageActionItem.AgeTransform;
            espionageActionItem.AgeTransform.AgeTooltip.AnchorMode = AgeTooltipAnchorMode.MouseIsUnderAnchor | AgeTooltipAnchorMode.InheritedTransform;
            espionageActionItem.RefreshContent(this.Observer, group, this.InterpreterContext, this.gameObject, this.departmentOfTheTreasury, this.ActiveSpy);
            espionageActionItem.AgeTransform.Enable = true;
            AgeTooltip ageTooltip = espionageActionItem.AgeTransform.AgeTooltip;
            if (ageTooltip != null)
            {
                ageTooltip.Class = "InfiltrationActionResume";
                ageTooltip.Content = "none";
                ageTooltip.ClientData = group;
            }
            // Enabling follows a priority: any failure flag disables the row, then a pending
            // execution does, then an interpreter context enables it. If none of these apply, the
            // row stays enabled from the line above.
            if (group.FailuresFlags != null && group.FailuresFlags.Count > 0)
            {
                espionageActionItem.AgeTransform.Enable = false;
            }
            else if (this.pendingExecution != null)
            {
                espionageActionItem.AgeTransform.Enable = false;
            }
            else if (this.InterpreterContext != null)
            {
                espionageActionItem.AgeTransform.Enable = true;
            }
        }
    }

    void UpdateInfiltrationGroups()
    {
        IDatabase<InfiltrationAction> database = Databases.GetDatabase<InfiltrationAction>(false);
        if (database != null)
        {
            foreach (InfiltrationAction infiltrationAction in database)
            {
                // Actions whose category is neither the empire category nor the city category are
                // ignored.
                if (infiltrationAction.Category == InfiltrationActionOnEmpire.ReadonlyActionCategory)
                {
                    this.AssignActionToCategory(infiltrationAction, this.empireInfiltrationActionGroups);
                }
                else if (infiltrationAction.Category == InfiltrationActionOnCity.ReadonlyActionCategory)
                {
                    this.AssignActionToCategory(infiltrationAction, this.cityInfiltrationActionGroups);
                }
            }
            for (int i = 0; i < this.empireInfiltrationActionGroups.Count; i++)
            {
                // Sorts each group by ascending Level, so actions at levels 3, 1 and 2 appear as
                // 1, 2, 3.
                this.empireInfiltrationActionGroups[i].InfiltrationActions.Sort((InfiltrationAction left, InfiltrationAction right) => left.Level.CompareTo(right.Level));
            }
            for (int j = 0; j < this.cityInfiltrationActionGroups.Count; j++)
            {
                this.cityInfiltrationActionGroups[j].InfiltrationActions.Sort((InfiltrationAction left, InfiltrationAction right) => left.Level.CompareTo(right.Level));
            }
        }
    }

    void AssignActionToCategory(InfiltrationAction action, List<GuiInfiltrationActionGroup> groups)
    {
        // Groups are keyed by FirstName. The first action with a new name creates its group, so
        // group order follows the database's enumeration order, and later actions join existing
        // groups.
        GuiInfiltrationActionGroup guiInfiltrationActionGroup = groups.Find((GuiInfiltrationActionGroup match) => match.FirstName == action.FirstName);
        if (guiInfiltrationActionGroup == null)
        {
            guiInfiltrationActionGroup = new GuiInfiltrationActionGroup(action.FirstName);
            groups.Add(guiInfiltrationActionGroup);
        }
        guiInfiltrationActionGroup.InfiltrationActions.Add(action);
    }

    void UpdateCanExecuteOnGroups(List<GuiInfiltrationActionGroup> groups, int infiltrationLevel, InterpreterContext interpreterContext)
    {
        for (int i = 0; i < groups.Count; i++)
        {
            // Each group recomputes its own availability from the treasury, the infiltration level
            // and the context.
            groups[i].RefreshActionAvailability(this.departmentOfTheTreasury, infiltrationLevel, interpreterContext, base.GuiService);
        }
    }
}
