/*
 * Lists the quests of the bound empire's quest journal, filtered by quest state through a row of
 * filter toggles, and shows the details and steps of one selected quest. OnLoad reads the toggles
 * under FilterTable and maps toggles 0 to 3 to state masks. Bind attaches the journal, and OnShow
 * picks the starting filter and selection. The journal and event-service handlers only set
 * NeedRefresh. RefreshContent then ORs the masks of the switched-on toggles, collects the matching
 * visible quests, keeps or replaces the selection, rebuilds the quest table and calls
 * RefreshQuestInformation to fill the detail panel and the step table.
 */
#pragma warning disable 1591  // XML comment is missing

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// The list and dictionary fields are created in OnLoad and released in OnUnload, so they are null
/// outside that window. The journal subscription lives from Bind to Unbind, and the event-service
/// subscription from OnLoadGame to OnUnloadGame.
/// </summary>
public class GameQuestScreen : GuiPlayerControllerScreen
{
    /// <summary>
    /// Construct a new instance of <c>GameQuestScreen</c>.
    /// </summary>
    public GameQuestScreen()
    {
        this.EnableCaptureBackgroundOnShow = true;
        this.EnableMenuAudioLayer = true;
        this.EnableNavigation = true;
    }

    /// <summary>
    /// Defines the filter table.
    /// </summary>
    public AgeTransform FilterTable;

    /// <summary>
    /// Defines the quest table.
    /// </summary>
    public AgeTransform QuestTable;

    /// <summary>
    /// Defines the scroll view for the quest table.
    /// </summary>
    public AgeControlScrollView QuestTableScrollview;

    /// <summary>
    /// Defines the prefab for each item in the quest table.
    /// </summary>
    public Transform QuestItemPrefab;

    /// <summary>
    /// Defines the quest information panel.
    /// </summary>
    public AgeTransform QuestInformationPanel;

    /// <summary>
    /// Defines the current quest image.
    /// </summary>
    public AgePrimitiveImage CurrentQuestImage;

    /// <summary>
    /// Defines the current quest title.
    /// </summary>
    public AgePrimitiveLabel CurrentQuestTitle;

    /// <summary>
    /// Defines the current quest description scrollview.
    /// </summary>
    public AgeControlScrollView CurrentQuestDescriptionScrollview;

    /// <summary>
    /// Defines the current quest description.
    /// </summary>
    public AgePrimitiveLabel CurrentQuestDescription;

    /// <summary>
    /// Defines the quest type icon.
    /// </summary>
    public AgePrimitiveImage CurrentQuestTypeIcon;

    /// <summary>
    /// Defines the quest type title.
    /// </summary>
    public AgePrimitiveLabel CurrentQuestTypeTitle;

    /// <summary>
    /// Defines the current quest objective.
    /// </summary>
    public AgePrimitiveLabel CurrentQuestObjective;

    /// <summary>
    /// Defines the current quest outcome.
    /// </summary>
    public AgePrimitiveLabel CurrentQuestOutcome;

    /// <summary>
    /// Defines the current quest step table.
    /// </summary>
    public AgeTransform CurrentQuestStepsTable;

    /// <summary>
    /// Defines the current quest step table scroll view.
    /// </summary>
    public AgeControlScrollView CurrentQuestStepsTableScrollview;

    /// <summary>
    /// Defines the prefab for each item in the quest step table.
    /// </summary>
    public Transform QuestStepPrefab;

    /// <summary>
    /// Defines the currently selected quest.
    /// </summary>
    public Quest CurrentQuest { get; set; }

    /// <summary>
    /// Gets the quest journal.
    /// </summary>
    public QuestJournal QuestJournal
    {
        get
        {
            return this.questJournal;
        }

        // Unsubscribes from the previous journal before replacing it, so an old journal no longer
        // raises refreshes on this screen after a rebind or Unbind. Assigning null, as Unbind
        // does, only detaches.
        private set
        {
            if (this.questJournal != null)
            {
                this.questJournal.Change -= this.QuestJournal_Change;
                this.questJournal.ActiveQuestChange -= this.QuestJournal_ActiveQuestChange;
            }

            this.questJournal = value;

            if (this.questJournal != null)
            {
                this.questJournal.Change += this.QuestJournal_Change;
                this.questJournal.ActiveQuestChange += this.QuestJournal_ActiveQuestChange;
            }
        }
    }

    public override void Bind(Empire empire)
    {
        base.Bind(empire);

        // When the empire has no DepartmentOfInternalAffairs, the QuestJournal property is not
        // assigned here and keeps its current value.
        DepartmentOfInternalAffairs doia = empire.GetAgency<DepartmentOfInternalAffairs>();
        if (doia != null)
        {
            this.QuestJournal = doia.QuestJournal;
        }

        if (this.QuestJournal == null)
        {
            // The error is logged but binding carries on, and NeedRefresh is still set below.
            Diagnostics.LogError("Failed to retrieve the quest journal for empire #{0}.", this.Empire.Index);
        }

        // Flags the screen for its refresh loop, enabled in OnLoad through UseRefreshLoop, instead
        // of rebuilding the tables immediately.
        this.NeedRefresh = true;
    }

    /// <summary>
    /// Resets the <c>GameQuestScreen</c> instance for the next game.
    /// </summary>
    public override void Unbind()
    {
        this.UnbindStepItems();
        this.CurrentQuest = null;
        this.QuestJournal = null;

        base.Unbind();
    }

    public override void RefreshContent()
    {
        base.RefreshContent();

        // compute our filter
        this.filter = QuestState.Unstarted;
        // Rebuilds the mask from scratch as QuestState.Unstarted ORed with the mask of each
        // switched-on toggle. For example, only toggle 1 on gives Unstarted | InProgress, and
        // toggle 0 on also adds Completed and Failed. The loop indexes filterToggles by
        // FilterTable child position, which matches because OnLoad built that list from the same
        // children in the same order.
        for (int i = 0; i < this.FilterTable.GetChildren().Count; i++)
        {
            AgeControlToggle toggle = this.filterToggles[i];
            if (toggle.State)
            {
                this.filter |= this.filtersByToggle[toggle];
            }
        }

        // fetch the quests that verify our filter
        this.filteredQuests.Clear();
        // Visits every declared QuestState value and reads from the journal each state that shares
        // a bit with the mask. Quests without a definition, or whose definition carries
        // QuestDefinition.TagHidden, are left out of the list.
        foreach (var state in Enum.GetValues(typeof(QuestState)))
        {
            if (((QuestState)state & this.filter) != 0)
            {
                this.filteredQuests.AddRange(this.QuestJournal.Read((QuestState)state).Where(q => q.QuestDefinition != null && !q.QuestDefinition.Tags.Contains(QuestDefinition.TagHidden)));
            }
        }

        // A selection that is still in the new list is kept. One that was filtered out is replaced
        // by the first listed quest, and an empty list clears the selection, which later hides the
        // information panel.
        if (this.filteredQuests.Count > 0)
        {
            if (this.CurrentQuest != null && this.filteredQuests.Contains(this.CurrentQuest) == false)
            {
                this.CurrentQuest = null;
            }

            if (this.CurrentQuest == null)
            {
                this.CurrentQuest = this.filteredQuests[0];
            }
        }
        else
        {
            this.CurrentQuest = null;
        }

        // The table takes the scroll view's width before its rows are reserved. ReserveChildren
        // sizes the row count, RefreshChildrenIList fills each row through QuestItemRefresh,
        // ArrangeChildren lays them out, and only then does the scroll view recompute its position
        // over the new layout.
        this.QuestTable.Width = this.QuestTableScrollview.AgeTransform.Width;
        this.QuestTable.ReserveChildren(this.filteredQuests.Count, this.QuestItemPrefab, "Quest");
        this.QuestTable.RefreshChildrenIList(this.filteredQuests, this.questItemRefreshDelegate, true, false);
        this.QuestTable.ArrangeChildren();
        this.QuestTableScrollview.OnPositionRecomputed();

        // Runs after CurrentQuest has been settled above, so the detail panel always describes the
        // quest that is selected in the table.
        this.RefreshQuestInformation();
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        // Tells the banner that the quest screen is open and shows the full empire banner and the
        // current-quest panel alongside it.
        this.GuiService.GetGuiPanel<ControlBanner>().OnShowScreen(GameScreenType.Quest);
        this.GuiService.Show(typeof(EmpireBannerPanel), EmpireBannerPanel.Full);
        this.GuiService.Show(typeof(CurrentQuestPanel));

        // Defaults to the in-progress filter. When exactly one Quest is passed in, that quest is
        // selected and its own state becomes the filter, so a Completed quest opens with toggle 2
        // on.
        this.filter = QuestState.InProgress;
        if (parameters.Length == 1 && parameters[0] is Quest)
        {
            this.CurrentQuest = parameters[0] as Quest;
            if (this.CurrentQuest != null)
            {
                this.filter = this.CurrentQuest.QuestState;
            }
        }

        for (int i = 0; i < this.filterToggles.Count; i++)
        {
            // A toggle is switched on only when its mask equals the filter exactly. An Unstarted
            // quest matches none of the four masks, so every toggle goes off and RefreshContent
            // then filters by Unstarted alone.
            this.filterToggles[i].State = this.filtersByToggle[this.filterToggles[i]] == this.filter;
        }

        // Without a passed quest, the journal's pinned ActiveQuest becomes the selection.
        // RefreshContent still replaces it if the filter excludes it.
        if (this.CurrentQuest == null && this.QuestJournal.ActiveQuest != null)
        {
            this.CurrentQuest = this.QuestJournal.ActiveQuest;
        }

        // register the screen for refresh
        this.NeedRefresh = true;
    }

    protected override IEnumerator OnHide(bool instant)
    {
        // Stops refreshes while hidden, and drops the selection so the next OnShow starts from its
        // own parameters.
        this.NeedRefresh = false;
        this.CurrentQuest = null;
        this.GuiService.GetGuiPanel<ControlBanner>().OnHideScreen(GameScreenType.Quest);
        yield return base.OnHide(instant);
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        // Subscribes to raised events so that updates to the selected quest refresh the screen.
        // OnUnloadGame removes this same handler.
        IEventService eventService = Services.GetService<IEventService>();

        if (eventService != null)
        {
            eventService.EventRaise += this.EventService_EventRaise;
        }
    }

    protected override void OnUnloadGame(IGame game)
    {
        // Unbind detaches the journal and the step items first, then the rows built for this game
        // are destroyed. Unsubscribing from the event service keeps the handler from running
        // against an unloaded game.
        this.Unbind();
        this.QuestTable.DestroyAllChildren();
        this.CurrentQuestStepsTable.DestroyAllChildren();

        IEventService eventService = Services.GetService<IEventService>();

        if (eventService != null)
        {
            eventService.EventRaise -= this.EventService_EventRaise;
        }

        base.OnUnloadGame(game);
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        // The delegate is created once here, and each RefreshContent reuses this same instance for
        // the quest rows.
        this.UseRefreshLoop = true;
        this.questItemRefreshDelegate = this.QuestItemRefresh;

        // collect our filters
        this.filter = QuestState.Unstarted;
        this.filterToggles = new List<AgeControlToggle>();
        this.filtersByToggle = new Dictionary<AgeControlToggle, QuestState>();
        // These names are read by the same index as the toggles: name i selects the GUI element
        // whose icon, color and title dress toggle i. Their order must therefore match both the
        // FilterTable children and the masks bound below.
        this.filterNames = new List<StaticString>();
        this.filterNames.Add("QuestStatusAll");
        this.filterNames.Add("QuestStatusCurrent");
        this.filterNames.Add("QuestStatusComplete");
        this.filterNames.Add("QuestStatusFailed");

        for (int i = 0; i < this.FilterTable.GetChildren().Count; i++)
        {
            this.filterToggles.Add(this.FilterTable.GetChildren()[i].GetComponent<AgeControlToggle>());
            // The toggle calls OnFilterSwitch by name on this game object, so renaming that method
            // breaks filter switching. All toggles start off, and OnShow decides which one is on.
            this.filterToggles[i].OnSwitchMethod = "OnFilterSwitch";
            this.filterToggles[i].OnSwitchObject = this.gameObject;
            this.filterToggles[i].State = false;

            // try and fetch the gui element
            ExtendedGuiElement filterGuiElement = null;
            GuiElement element;
            if (this.GuiService.GuiPanelHelper.TryGetGuiElement(this.filterNames[i], out element))
            {
                filterGuiElement = (ExtendedGuiElement)element;
            }

            // fill in the title and image
            for (int j = 0; j < this.filterToggles[i].AgeTransform.GetChildren().Count; j++)
            {
                AgeTransform child = this.filterToggles[i].AgeTransform.GetChildren()[j];
                if (child.name.EndsWith("Img"))
                {
                    if (filterGuiElement != null)
                    {
                        Texture2D texture;
                        if (this.GuiService.GuiPanelHelper.TryGetTextureFromIcon(filterGuiElement, GuiPanel.IconSize.Small, out texture))
                        {
                            child.GetComponent<AgePrimitiveImage>().Image = texture;
                        }

                        child.AgePrimitive.TintColor = filterGuiElement.Color;
                    }
                }
                else if (child.name.EndsWith("Title"))
                {
                    if (filterGuiElement != null)
                    {
                        child.GetComponent<AgePrimitiveLabel>().Text = filterGuiElement.Title;
                        child.AgePrimitive.TintColor = filterGuiElement.Color;
                    }
                }
            }
        }

        // bind them to their proper filter mode
        this.filtersByToggle.Add(this.filterToggles[0], QuestState.InProgress | QuestState.Completed | QuestState.Failed);
        this.filtersByToggle.Add(this.filterToggles[1], QuestState.InProgress);
        this.filtersByToggle.Add(this.filterToggles[2], QuestState.Completed);
        this.filtersByToggle.Add(this.filterToggles[3], QuestState.Failed);

        // These lists are created once and cleared on each refresh rather than reallocated.
        this.filteredQuests = new List<Quest>();
        this.activeQuestSteps = new List<QuestStepItem>();
    }

    protected override void OnUnload()
    {
        // Drops the references created in OnLoad. Any call that reads them before the next OnLoad
        // will find null.
        this.activeQuestSteps = null;
        this.filteredQuests = null;
        this.filterNames = null;
        this.filtersByToggle = null;
        this.filterToggles = null;
        this.questItemRefreshDelegate = null;
        base.OnUnload();
    }

    private void OnCloseCB(GameObject obj)
    {
        this.HandleCancelRequest();
    }

    private void OnFilterSwitch(GameObject obj)
    {
        // Gives the filter toggles radio behaviour: only the toggle that raised the switch stays
        // on, so the rebuilt filter holds a single mask. Clearing the selection makes
        // RefreshContent pick the first quest of the new list.
        for (int i = 0; i < this.filterToggles.Count; i++)
        {
            this.filterToggles[i].State = this.filterToggles[i].gameObject == obj;
        }

        this.CurrentQuest = null;
        this.NeedRefresh = true;
    }

    private void OnPinQuestCB(GameObject obj)
    {
        if (this.QuestJournal == null)
        {
            return;
        }

        // The quest is carried by the toggle's OnSwitchDataObject. Switching the toggle on pins
        // that quest as the journal's ActiveQuest, and switching it off clears the pin whichever
        // quest was pinned.
        var toggle = obj.GetComponent<AgeControlToggle>();
        if (toggle.State)
        {
            this.QuestJournal.ActiveQuest = toggle.OnSwitchDataObject as Quest;
        }
        else
        {
            this.QuestJournal.ActiveQuest = null;
        }
    }

    private void RefreshQuestInformation()
    {
        // The panel is visible only while a quest is selected, and everything below is skipped
        // otherwise.
        this.QuestInformationPanel.Visible = this.CurrentQuest != null;

        if (this.QuestInformationPanel.Visible)
        {
            IGuiPanelHelper guiPanelHelper = this.GuiService.GuiPanelHelper;
            Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");

            GuiElement questGuiElement = null;
            QuestGuiElement questDefinitionGuiElement = null;

            // try and retrieve the quest gui element
            if (guiPanelHelper.TryGetGuiElement(this.CurrentQuest.QuestDefinition.Name, out questGuiElement))
            {
                // parse our label texts
                this.CurrentQuestTitle.Text = questGuiElement.Title;
                // Localizes the description with the quest's own variables. The label is touched
                // only when the text differs: its height is zeroed and the new text set, while
                // unchanged text leaves label and height alone.
                string text = QuestStepItem.ComputeLocalizedQuestText(questGuiElement.Description, this.CurrentQuest.LocalizationVariables);
                if (this.CurrentQuestDescription.Text != text)
                {
                    this.CurrentQuestDescription.AgeTransform.Height = 0f;
                    this.CurrentQuestDescription.Text = text;}

                this.CurrentQuestImage.Image = AgeManager.Instance.FindDynamicTexture(questGuiElement.Icons.Default, false);

                // Only a QuestGuiElement carries Objective and Outcome texts. A plain GuiElement
                // yields an empty objective here and an empty completed outcome below.
                questDefinitionGuiElement = questGuiElement as QuestGuiElement;

                if (questDefinitionGuiElement != null)
                {
                    this.CurrentQuestObjective.Text = QuestStepItem.ComputeLocalizedQuestText(questDefinitionGuiElement.Objective, CurrentQuest.LocalizationVariables);                    
                }
                else
                {
                    this.CurrentQuestObjective.Text = string.Empty;
                }


                // Chooses the outcome text by state. InProgress and Unstarted show the
                // current-status text, Failed shows the failed-status text, and any other state,
                // such as Completed, shows the definition's own outcome when a QuestGuiElement
                // exists and empty text otherwise.
                if (this.CurrentQuest.QuestState == QuestState.InProgress || this.CurrentQuest.QuestState == QuestState.Unstarted)
                {
                    this.CurrentQuestOutcome.Text = QuestStepItem.ComputeLocalizedQuestText("%QuestStatusCurrentDescription", CurrentQuest.LocalizationVariables);
                }
                else if (this.CurrentQuest.QuestState == QuestState.Failed)
                {
                    this.CurrentQuestOutcome.Text = QuestStepItem.ComputeLocalizedQuestText("%QuestStatusFailedDescription", CurrentQuest.LocalizationVariables);
                }
                else if (questDefinitionGuiElement != null)
                {
                    this.CurrentQuestOutcome.Text = QuestStepItem.ComputeLocalizedQuestText(questDefinitionGuiElement.Outcome, CurrentQuest.LocalizationVariables);
                }
                else
                {
                    this.CurrentQuestOutcome.Text = string.Empty;
                }
            }
            else
            {
                // When no GUI element exists, the raw definition name serves as the title and the
                // other texts and the image are cleared.
                this.CurrentQuestDescription.AgeTransform.Height = 0f;
                this.CurrentQuestTitle.Text = this.CurrentQuest.QuestDefinition.Name;
                this.CurrentQuestDescription.Text = string.Empty;
                this.CurrentQuestObjective.Text = string.Empty;
                this.CurrentQuestOutcome.Text = string.Empty;
                this.CurrentQuestImage.Image = null;
            }

            // setup the quest type
            QuestItem.DisplayQuestType(this.GuiService.GuiPanelHelper, this.CurrentQuest, this.Empire, true, this.CurrentQuestTypeTitle, this.CurrentQuestTypeIcon);

            // update our steps
            this.UnbindStepItems();
            // Step items bound for the previous quest are unbound before the table is rebuilt, and
            // the table takes the scroll view's height.
            this.CurrentQuestStepsTable.Height = this.CurrentQuestStepsTableScrollview.AgeTransform.Height;

            if (null != this.CurrentQuest.QuestDefinition.Steps && this.CurrentQuest.QuestDefinition.Steps.Length > 0)
            {
                this.CurrentQuestStepsTable.Visible = true;
                // RefreshChildrenArray calls QuestStepItemRefresh once per definition step, which
                // binds each row to the current quest. The resulting QuestStepItem components are
                // then kept in activeQuestSteps.
                this.CurrentQuestStepsTable.ReserveChildren(this.CurrentQuest.QuestDefinition.Steps.Length, this.QuestStepPrefab, "Step");
                this.CurrentQuestStepsTable.RefreshChildrenArray(this.CurrentQuest.QuestDefinition.Steps, this.QuestStepItemRefresh, true, true);
                this.CurrentQuestStepsTable.ArrangeChildren();
                this.activeQuestSteps.Clear();
                this.activeQuestSteps.AddRange(this.CurrentQuestStepsTable.GetChildren<QuestStepItem>(true));

                // first, collect which steps have been activated
                List<QuestStep> activeSteps = new List<QuestStep>();
                // A step counts as activated when its name resolves to an index inside StepStates
                // and the state at that index is nonzero. For example, steps A and B with
                // StepStates {1, 0} activate only A.
                for (int i = 0; i < this.CurrentQuest.QuestDefinition.Steps.Length; i++)
                {
                    QuestStep questStep = this.CurrentQuest.QuestDefinition.Steps[i];
                    int stepIndex = this.CurrentQuest.GetStepIndexByName(questStep.Name);
                    if (stepIndex != -1 && stepIndex < this.CurrentQuest.StepStates.Length && this.CurrentQuest.StepStates[stepIndex] != 0)
                    {
                        activeSteps.Add(questStep);
                    }
                }

                // then, update visibility depending on the current status of those steps
                for (int i = 0; i < this.activeQuestSteps.Count; i++)
                {
                    var stepItem = this.activeQuestSteps[i];
                    // A row is hidden unless some activated step resolves to the row's StepIndex.
                    // Hidden rows are drawn at half alpha, and activated ones at full alpha.
                    bool hidden = activeSteps.FirstOrDefault(match => this.CurrentQuest.GetStepIndexByName(match.Name) == stepItem.StepIndex) == null;
                    stepItem.AgeTransform.Alpha = hidden ? 0.5f : 1f;

                    bool alwaysVisible = stepItem.QuestStep.AlwaysVisible;
                    // Hidden steps not marked AlwaysVisible are masked: they get the
                    // "QuestStatusCurrent" icon and color, a "?" description, an empty tooltip and
                    // an unknown reward. Hidden AlwaysVisible steps stay dimmed but keep their
                    // text.
                    if (hidden && alwaysVisible == false)
                    {
                        if (this.GuiService.GuiPanelHelper.TryGetGuiElement("QuestStatusCurrent", out questGuiElement))
                        {
                            ExtendedGuiElement extendedGuiElement = questGuiElement as ExtendedGuiElement;

                            Texture2D texture;
                            if (questGuiElement != null && guiPanelHelper.TryGetTextureFromIcon(questGuiElement, GuiPanel.IconSize.Small, out texture))
                            {
                                stepItem.StatusIcon.Image = texture;
                            }

                            if (extendedGuiElement != null)
                            {
                                stepItem.StatusIcon.TintColor = extendedGuiElement.Color;
                            }
                        }

                        stepItem.DescriptionLabel.Text = "?";
                        stepItem.DescriptionLabel.AgeTransform.AgeTooltip.Content = string.Empty;
                        stepItem.SetUnknownReward();
                    }
                }
            }
            else
            {
                // A definition with no steps hides the step table instead of leaving old rows on
                // show.
                this.CurrentQuestStepsTable.Visible = false;
            }

            // Both scroll views return to the top, so a newly selected quest is read from its
            // start.
            this.CurrentQuestStepsTableScrollview.ResetUp();
            this.CurrentQuestDescriptionScrollview.ResetUp();
        }
    }

    private void OnSelectQuest(GameObject obj)
    {
        // The selected quest comes from the clicked toggle's data object. Only the detail panel is
        // refreshed, and the list is not rebuilt.
        AgeControlToggle toggle = obj.GetComponent<AgeControlToggle>();
        this.CurrentQuest = toggle.OnSwitchDataObject as Quest;
        toggle.State = true;

        // un-toggle all other quests
        for (int i = 0; i < this.QuestTable.GetChildren().Count; i++)
        {
            // Only the row holding the selected quest is highlighted, and only while its alpha is
            // above zero, so a row with zero alpha stays unhighlighted.
            QuestItem item = this.QuestTable.GetChildren()[i].GetComponent<QuestItem>();
            item.SelectionHighlight.State = item.Quest == this.CurrentQuest && item.AgeTransform.Alpha > 0f;
        }

        this.RefreshQuestInformation();
    }

    private void OnShowLocation()
    {
        this.HandleCancelRequest();
    }

    private void EventService_EventRaise(object sender, EventRaiseEventArgs e)
    {
        // Events are ignored while the screen is hidden or has no journal.
        if (this.IsVisible == false)
        {
            return;
        }

        if (this.QuestJournal == null)
        {
            return;
        }

        // Only an EventQuestUpdated whose quest GUID matches the selected quest flags a refresh.
        // Updates to other quests are ignored by this handler.
        var eventUpdated = e.RaisedEvent as EventQuestUpdated;
        if (eventUpdated != null)
        {
            if (this.CurrentQuest != null && this.CurrentQuest.GUID == eventUpdated.Quest.GUID)
            {
                this.NeedRefresh = true;
            }
        }
    }

    private void QuestJournal_Change(object sender, QuestJournalChangeEventArgs e)
    {
        // Both journal handlers only set the flag, so several changes in a row lead to a single
        // rebuild on the refresh loop.
        this.NeedRefresh = true;
    }

    private void QuestJournal_ActiveQuestChange(object sender, QuestJournalChangeEventArgs e)
    {
        this.NeedRefresh = true;
    }

    private void QuestStepItemRefresh(AgeTransform tableitem, QuestStep step, int index)
    {
        QuestStepItem questStepItem = tableitem.GetComponent<QuestStepItem>();
        questStepItem.Bind(this.CurrentQuest, step, index, this.Empire, this.gameObject);
        questStepItem.RefreshContent();
    }

    private void QuestItemRefresh(AgeTransform tableitem, Quest quest, int index)
    {
        QuestItem item = tableitem.GetComponent<QuestItem>();
        // A row shows as pinned when its quest is the journal's ActiveQuest and as selected when
        // it is CurrentQuest. With no journal, no row shows as pinned.
        bool pinned = this.QuestJournal != null && quest == this.QuestJournal.ActiveQuest;
        item.RefreshContent(quest, this.gameObject, this.Empire, quest == this.CurrentQuest, pinned);
    }

    private void UnbindStepItems()
    {
        // Unbinds every row currently in the step table. It runs both before rebuilding the steps
        // and from Unbind.
        for (int i = 0; i < this.CurrentQuestStepsTable.GetChildren().Count; i++)
        {
            this.CurrentQuestStepsTable.GetChildren()[i].GetComponent<QuestStepItem>().Unbind();
        }
    }

    /// <summary>
    /// The OR of the masks of the switched-on filter toggles, together with Unstarted. Each
    /// QuestState value that shares a bit with it contributes quests to filteredQuests.
    /// </summary>
    private QuestState filter;
    private List<AgeControlToggle> filterToggles;
    /// <summary>
    /// Keyed by toggle instance, and filled in OnLoad with one mask for each of the first four
    /// toggles.
    /// </summary>
    private Dictionary<AgeControlToggle, QuestState> filtersByToggle;
    private List<StaticString> filterNames;
    private List<Quest> filteredQuests;
    /// <summary>
    /// The step-item components of the step table after the last rebuild, reused across refreshes.
    /// </summary>
    private List<QuestStepItem> activeQuestSteps;
    private QuestJournal questJournal;
    private AgeTransform.RefreshTableItem<Quest> questItemRefreshDelegate;
}
