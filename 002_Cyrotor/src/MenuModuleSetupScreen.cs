/// <summary>
/// Runs the mod setup menu, where the player picks the runtime modules to load, filters the
/// available ones by tag, and saves, deletes or activates named module playlists. OnLoad creates
/// the table-item callbacks and subscribes to publication events. OnShow loads the module database,
/// builds the tag filters, starts the drag coroutine, subscribes to the subscription, runtime and
/// Steam UGC events, refreshes, and then loads the playlists. RefreshContent rebuilds all four
/// tables from the private lists, so nearly every handler edits a list and then calls it. Playlists
/// are stored as XML files in the user playlist folder. Validating records the chosen configuration
/// and reloads the runtime only when that configuration differs from the running one. The class
/// also acts as the comparer that sorts the available-module table.
/// </summary>
public class MenuModuleSetupScreen : GuiMenuScreen, System.Collections.Generic.IComparer<AgeTransform> {
    /// <summary>
    /// Cursor distance that must be exceeded, measured as the length of previousMousePosition minus
    /// the cursor, before an armed drag is reported as moved in UpdateDrag.
    /// </summary>
    public const float DragThreshold = 3f;
    public const string FirstSortString = "AAAAAA";
    public const int ModuleTagCategoriesVerticalSpacing = 10;

    public UnityEngine.Transform ModuleTagFilterPrefab;
    public UnityEngine.Transform ModuleLinePrefab;
    public UnityEngine.Transform EnabledModuleLinePrefab;
    public UnityEngine.Transform ModulePlaylistCardPrefab;
    public AgeTransform AvailableGuiModulesTable;
    public AgeControlScrollView AvailableGuiModulesScrollView;
    public AgeControlScrollView ModuleTagFiltersScrollView;
    public AgeTransform ModuleTypeFiltersTable;
    public AgeTransform FolderFiltersTable;
    public AgeTransform OtherFiltersTable;
    public AgeTransform NoEnabledModulesLabel;
    public AgeTransform EnabledModulesPanel;
    public AgeTransform EnabledGuiModulesTable;
    public AgeControlScrollView EnabledGuiModulesScrollView;
    public AgeTransform ModulePlaylistsPanel;
    public AgeTransform GuiModulePlaylistsTable;
    public AgeControlScrollView GuiModulePlaylistsScrollView;
    public AgeTransform ModulePlaylistsInfoPanel;
    public AgePrimitiveLabel ModulePlaylistInfoTitle;
    public AgePrimitiveLabel ModulePlaylistInfoDescription;
    public AgePrimitiveImage ModulePlaylistInfoPortrait;
    public AgeControlButton CancelModificationsButton;
    public AgeControlButton SaveAsButton;
    public AgeControlButton SaveButton;
    public AgeControlButton ValidateButton;
    public AgeTransform NoAvailableModulesLabel;
    public AgeTransform OpenWorkshopButton;
    public AgeTransform OpenWorkshopButtonNoModules;
    /// <summary>
    /// Each element is shown only while at least one available module exists;
    /// RefreshNoModuleDisplay sets this on every refresh.
    /// </summary>
    public AgeTransform[] HideIfNoModules;

    /// <summary>
    /// Keeps the UpdateDrag coroutine looping. OnShow sets it to true before starting the
    /// coroutine, and OnHide sets it to false, which ends the loop on its next frame.
    /// </summary>
    private bool updateDrag;
    /// <summary>
    /// Set when the player adds or removes an enabled module. Cleared by SwitchGuiModulePlaylist,
    /// by saving, or by confirming the cancel prompt. It decides whether cancel, playlist switch
    /// and validate ask for confirmation, and it enables the cancel and save buttons.
    /// </summary>
    private bool modified;
    private GuiModulePlaylist selectedGuiModulePlaylist;
    /// <summary>
    /// Game object of the control whose message-panel answer is still pending. Confirm handlers
    /// read it back, so it has to be stored before the panel is shown.
    /// </summary>
    private UnityEngine.GameObject selection;
    /// <summary>
    /// Slot in guiModulePlaylists whose playlist has the same name as the one being saved.
    /// SaveOrCreateSelectedModulePlaylist records it, and OnConfirmOverwriteModulePlaylist replaces
    /// that slot.
    /// </summary>
    private int tempGuiModulePlaylistIndex;
    /// <summary>
    /// Per-item callbacks passed to RefreshChildrenIList. They are created in OnLoad and set to
    /// null in OnUnload, so refreshing is only valid between those two calls.
    /// </summary>
    private AgeTransform.RefreshTableItem<GuiModule> setupAvailableGuiModuleDelegate;
    private AgeTransform.RefreshTableItem<GuiModule> setupEnabledGuiModuleDelegate;
    private AgeTransform.RefreshTableItem<GuiModulePlaylist> setupGuiModulePlaylistsDelegate;
    private AgeTransform.RefreshTableItem<string> setupModuleTagFilterDelegate;
    /// <summary>
    /// Database modules with the vanilla module removed, refilled by
    /// RefreshAvailableRuntimeModules.
    /// </summary>
    private System.Collections.Generic.List<Cyrotor.Unity.Runtime.RuntimeModule> availableRuntimeModules = new System.Collections.Generic.List<Cyrotor.Unity.Runtime.RuntimeModule>();
    /// <summary>
    /// Tags currently toggled on in the filters. An available line counts as matching only if its
    /// module carries every one of them.
    /// </summary>
    private System.Collections.Generic.List<string> enabledModuleTags = new System.Collections.Generic.List<string>();
    /// <summary>
    /// Wrappers rebuilt from scratch by BuildListOfAvailableModules on each refresh: one per
    /// available runtime module, plus one per download that is not installed yet.
    /// </summary>
    private System.Collections.Generic.List<GuiModule> availableGuiModules = new System.Collections.Generic.List<GuiModule>();
    /// <summary>
    /// Modules in the configuration being edited. SortEnabledModules rebuilds the list on every
    /// refresh, so other code should not keep a reference to the old list.
    /// </summary>
    private System.Collections.Generic.List<GuiModule> enabledGuiModules = new System.Collections.Generic.List<GuiModule>();
    private System.Collections.Generic.List<GuiModulePlaylist> guiModulePlaylists = new System.Collections.Generic.List<GuiModulePlaylist>();
    private System.Collections.Generic.List<string> moduleTypeModuleTags = new System.Collections.Generic.List<string>();
    private System.Collections.Generic.List<string> folderModuleTags = new System.Collections.Generic.List<string>();
    private System.Collections.Generic.List<string> otherModuleTags = new System.Collections.Generic.List<string>();
    /// <summary>
    /// Publication tasks that have reported progress and have not yet succeeded or failed. Modules
    /// whose name matches one of them are shown as uploading.
    /// </summary>
    private System.Collections.Generic.List<IRuntimeModulePublicationTask> publicationTasks = new System.Collections.Generic.List<IRuntimeModulePublicationTask>();
    /// <summary>
    /// Cursor position from the previous drag step. It is used to measure the drag threshold and to
    /// detect cursor movement during a drag.
    /// </summary>
    private UnityEngine.Vector2 previousMousePosition = UnityEngine.Vector2.zero;

    /// <summary>
    /// Localization key for the breadcrumb. Assigning to the setter has no effect.
    /// </summary>
    public override string MenuName {
        get {
            return "%BreadcrumbModTitle";
        }
        set {
        }
    }

    private Cyrotor.Unity.Framework.IDatabase<Cyrotor.Unity.Runtime.RuntimeModule> RuntimeModuleDatabase { get; set; }

    private Cyrotor.Unity.Runtime.RuntimeModule VanillaModule { get; set; }

    private GuiModulePlaylist VanillaGuiModulePlaylist { get; set; }

    /// <summary>
    /// Assigning a different non-null playlist loads its configuration through
    /// SwitchGuiModulePlaylist, which replaces the enabled list and clears modified. Assigning the
    /// same object does nothing. Assigning null only forgets the selection and leaves the enabled
    /// list as it is, which OnClickAvailableLineCB relies on when it detaches from vanilla.
    /// </summary>
    private GuiModulePlaylist SelectedGuiModulePlaylist {
        get {
            return this.selectedGuiModulePlaylist;
        }
        set {
            if (value == null) {
                this.selectedGuiModulePlaylist = null;
            } else if (value != this.selectedGuiModulePlaylist) {
                this.selectedGuiModulePlaylist = value;
                this.SwitchGuiModulePlaylist(this.selectedGuiModulePlaylist);
            }
        }
    }

    /// <summary>
    /// Builds the configuration from the enabled list, with the vanilla module first unless a
    /// custom standalone is enabled. For example, enabled [ConvA, ExtB] with no standalone gives
    /// [Vanilla, ConvA, ExtB], while enabled [StandS, ExtB] gives [StandS, ExtB]. It reads
    /// CustomStandaloneModuleEnabled, which is set by SortEnabledModules during the last
    /// RefreshContent, and it needs VanillaModule to be non-null.
    /// </summary>
    private Cyrotor.Unity.Runtime.RuntimeModuleConfiguration[] CurrentModuleConfiguration {
        get {
            System.Collections.Generic.List<Cyrotor.Unity.Runtime.RuntimeModuleConfiguration> configurations = new System.Collections.Generic.List<Cyrotor.Unity.Runtime.RuntimeModuleConfiguration>();
            if (this.CustomStandaloneModuleEnabled == null) {
                configurations.Add(new Cyrotor.Unity.Runtime.RuntimeModuleConfiguration((string)this.VanillaModule.Name));
            }
            foreach (GuiModule guiModule in this.enabledGuiModules) {
                configurations.Add(new Cyrotor.Unity.Runtime.RuntimeModuleConfiguration((string)guiModule.Module.Name));
            }
            return configurations.ToArray();
        }
    }

    /// <summary>
    /// First standalone module found by SortEnabledModules. RefreshContent resets it to null before
    /// sorting. While it is set, other standalone lines are disabled and vanilla is left out of the
    /// configuration.
    /// </summary>
    private GuiModule CustomStandaloneModuleEnabled { get; set; }

    /// <summary>
    /// First conversion module found by SortEnabledModules. While it is set, every other conversion
    /// line in the available table is disabled.
    /// </summary>
    private GuiModule ConversionModuleEnabled { get; set; }

    /// <summary>
    /// The single module-type tag that is toggled on, or null. OnToggleModuleTagFilter uses it to
    /// keep the type category one-choice-only.
    /// </summary>
    private string SelectedModuleTypeTag { get; set; }

    /// <summary>
    /// The single folder tag that is toggled on, or null, kept one-choice-only in the same way as
    /// the type tag.
    /// </summary>
    private string SelectedFolderTag { get; set; }

    /// <summary>
    /// Orders table items by the GuiModule behind their ModuleLine components, using
    /// GuiModule.CompareTo. Both items must carry a ModuleLine. OnLoad installs this comparer on
    /// the available table, and RefreshContent calls Sort on that table.
    /// </summary>
    public int Compare(AgeTransform x, AgeTransform y) {
        GuiModule guiModuleX = x.GetComponent<ModuleLine>().GuiModule;
        GuiModule guiModuleY = y.GetComponent<ModuleLine>().GuiModule;
        return guiModuleX.CompareTo(guiModuleY);
    }

    /// <summary>
    /// Linear search by name through the available wrappers. It returns the portrait of the first
    /// match, or null when no module has that name.
    /// </summary>
    public UnityEngine.Texture2D GetPortraitOfGuiModule(string moduleName) {
        for (int i = 0; i < this.availableGuiModules.Count; i++) {
            if (this.availableGuiModules[i].Name == moduleName) {
                return this.availableGuiModules[i].Portrait;
            }
        }
        return null;
    }

    /// <summary>
    /// With unsaved edits, asks a yes/no question and leaves the rest to DoCancelRequest. While the
    /// show animation is still running, a coroutine waits for it to end and calls this method
    /// again. Otherwise it shows the main menu once this screen has hidden. It returns true on
    /// every path.
    /// </summary>
    public override bool HandleCancelRequest() {
        if (this.modified) {
            MessagePanel.Instance.Show("%ConfirmModSetupWithoutSaving", string.Empty, MessagePanelButtons.YesNo, new MessagePanel.EventHandler(this.DoCancelRequest), MessagePanelType.IMPORTANT, new MessagePanelButton[0]);
        } else {
            if (base.IsShowing) {
                base.StartCoroutine(this.HandleCancelRequestWhenShowingFinished());
                return true;
            }
            base.GuiService.GetGuiPanel<MenuMainScreen>().ShowWhenFinishedHiding(new object[0]);
        }
        return true;
    }

    /// <summary>
    /// Takes the enabled list in the order given by the caller before reading
    /// CurrentModuleConfiguration, so the new playlist records that order. Selecting the new object
    /// runs SwitchGuiModulePlaylist, which rebuilds the enabled list from that configuration and
    /// clears modified. The save then asks before overwriting an existing playlist with the same
    /// name.
    /// </summary>
    public void OnConfirmCreateModulePlaylist(string modulePlaylistName, string modulePlaylistDescription, UnityEngine.Texture2D portrait, System.Collections.Generic.List<GuiModule> sortedEnabledGuiModules) {
        this.enabledGuiModules = sortedEnabledGuiModules;
        this.SelectedGuiModulePlaylist = new GuiModulePlaylist(new ModulePlaylist(modulePlaylistName, modulePlaylistDescription, portrait, this.CurrentModuleConfiguration));
        this.SaveOrCreateSelectedModulePlaylist(false);
    }

    /// <summary>
    /// Stores the release notes on the module and asks the publication service to publish it. The
    /// screen refreshes only when Publish returns true. A null module or a missing service does
    /// nothing.
    /// </summary>
    public void OnConfirmShareModule(ExtendedModuleLine moduleLine, string releaseNotes) {
        Cyrotor.Unity.Runtime.RuntimeModuleEx module = moduleLine.GuiModule.Module;
        if (module != null) {
            module.ReleaseNotes = releaseNotes;
            IRuntimeModulePublicationService service = Cyrotor.Unity.Framework.Services.GetService<IRuntimeModulePublicationService>();
            if (service != null) {
                bool published = service.Publish(module, releaseNotes, null);
                if (published) {
                    this.RefreshContent();
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds every table from the lists. Sorting the enabled modules comes first because it sets
    /// the standalone and conversion slots, which SetupAvailableGuiModule then reads to disable
    /// competing lines. The available wrappers are recreated, so per-line flags do not carry over
    /// between refreshes.
    /// </summary>
    public override void RefreshContent() {
        base.RefreshContent();
        this.CustomStandaloneModuleEnabled = null;
        this.ConversionModuleEnabled = null;
        this.SortEnabledModules();
        // Height is reset to zero before the rows are reserved and filled, so ArrangeChildren lays
        // the table out from its current items only.
        this.EnabledGuiModulesTable.Height = 0f;
        this.EnabledGuiModulesTable.ReserveChildren(this.enabledGuiModules.Count, this.EnabledModuleLinePrefab, "EnabledModuleLine");
        this.EnabledGuiModulesTable.RefreshChildrenIList(this.enabledGuiModules, this.setupEnabledGuiModuleDelegate, true, false);
        this.EnabledGuiModulesTable.ArrangeChildren();
        this.EnabledGuiModulesScrollView.OnPositionRecomputed();
        this.BuildListOfAvailableModules();
        this.AvailableGuiModulesTable.Height = 0f;
        this.AvailableGuiModulesTable.ReserveChildren(this.availableGuiModules.Count, this.ModuleLinePrefab, "AvailableModuleLine");
        this.AvailableGuiModulesTable.RefreshChildrenIList(this.availableGuiModules, this.setupAvailableGuiModuleDelegate, true, false);
        this.AvailableGuiModulesTable.ArrangeChildren();
        this.AvailableGuiModulesScrollView.OnPositionRecomputed();
        // Sorting uses this class's Compare method, which OnLoad installed as ChildrenComparer.
        this.AvailableGuiModulesTable.Sort();
        this.GuiModulePlaylistsTable.Height = 0f;
        this.GuiModulePlaylistsTable.ReserveChildren(this.guiModulePlaylists.Count, this.ModulePlaylistCardPrefab, "ModuleCardPrefab");
        this.GuiModulePlaylistsTable.RefreshChildrenIList(this.guiModulePlaylists, this.setupGuiModulePlaylistsDelegate, true, false);
        this.GuiModulePlaylistsTable.ArrangeChildren();
        this.GuiModulePlaylistsScrollView.OnPositionRecomputed();
        // Other tags are recomputed because the set of modules may have changed since the last
        // refresh.
        this.RefreshOtherModuleTagFilters();
        this.OtherFiltersTable.Height = 0f;
        this.OtherFiltersTable.ReserveChildren(this.otherModuleTags.Count, this.ModuleTagFilterPrefab, "ModuleTag");
        this.OtherFiltersTable.RefreshChildrenIList(this.otherModuleTags, this.setupModuleTagFilterDelegate, true, false);
        this.OtherFiltersTable.ArrangeChildren();
        // Stacks the other filters below the folder filters with a 10-unit gap. For example, a
        // folder table at Y 40 with height 90 puts this table at Y 140. It depends on
        // SetModuleTagFilters having already placed the folder table.
        this.OtherFiltersTable.Y = this.FolderFiltersTable.Y + this.FolderFiltersTable.Height + 10f;
        // The scroll area ends at the bottom of the last filter table, so all three categories can
        // be scrolled into view.
        this.ModuleTagFiltersScrollView.VirtualArea.Height = this.OtherFiltersTable.Y + this.OtherFiltersTable.Height;
        this.ModuleTagFiltersScrollView.OnPositionRecomputed();
        this.NoEnabledModulesLabel.Visible = (this.enabledGuiModules.Count == 0);
        this.RefreshNoModuleDisplay();
        this.RefreshButtons();
        // Runs after the playlist table is rebuilt so the new cards show the current selection.
        this.EnforceRadio();
        this.RefreshModulePlaylistInfo();
    }

    /// <summary>
    /// After the base hide finishes, clears the selection, the tag state and every list, releases
    /// the playlist portrait textures, and removes the event handlers added in OnShow. Setting
    /// updateDrag to false ends the UpdateDrag loop on its next frame. Because the selected
    /// playlist is set to null first, the setter does not reload anything.
    /// </summary>
    protected override System.Collections.IEnumerator OnHide(bool instant) {
        yield return base.OnHide(instant);
        this.SelectedGuiModulePlaylist = null;
        this.VanillaGuiModulePlaylist = null;
        this.SelectedFolderTag = null;
        this.SelectedModuleTypeTag = null;
        this.selection = null;
        this.updateDrag = false;
        base.GuiService.GetGuiPanel<QueueDragPanel>().CancelDrag();
        this.availableRuntimeModules.Clear();
        this.enabledModuleTags.Clear();
        this.availableGuiModules.Clear();
        this.enabledGuiModules.Clear();
        this.guiModulePlaylists.Clear();
        this.moduleTypeModuleTags.Clear();
        this.folderModuleTags.Clear();
        this.otherModuleTags.Clear();
        this.VanillaModule = null;
        this.RuntimeModuleDatabase = null;
        // Releases the dynamic textures named ModPlaylistPortrait followed by an index. With a
        // count of 3, these are ModPlaylistPortrait0, ModPlaylistPortrait1 and
        // ModPlaylistPortrait2.
        for (int i = 0; i < CreateModulePlaylistModalPanel.DefaultPlaylistPortraitCount; i++) {
            AgeManager.Instance.ReleaseDynamicTexture("ModPlaylistPortrait" + i);
        }
        IRuntimeModuleSubscriptionService subscriptionService = Cyrotor.Unity.Framework.Services.GetService<IRuntimeModuleSubscriptionService>();
        if (subscriptionService != null) {
            subscriptionService.ItemDownloadProgress -= this.RuntimeModuleSubscriptionService_ItemDownloadProgress;
        }
        Cyrotor.Unity.Runtime.IRuntimeService runtimeService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Runtime.IRuntimeService>();
        if (runtimeService != null) {
            runtimeService.RuntimeModuleDatabaseUpdate -= this.RuntimeService_RuntimeModuleDatabaseUpdate;
        }
        Cyrotor.Unity.Steam.ISteamUGCService steamUGCService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Steam.ISteamUGCService>();
        if (steamUGCService != null) {
            steamUGCService.SteamUGCRemoteStoragePublishedFileSubscribed -= this.SteamUGCService_SteamUGCRemoteStoragePublishedFileSubscribed;
            steamUGCService.SteamUGCRemoteStoragePublishedFileUnsubscribed -= this.SteamUGCService_SteamUGCRemoteStoragePublishedFileUnsubscribed;
            steamUGCService.SteamUGCItemUpdateSubmited -= this.SteamUGCService_SteamUGCItemUpdateSubmited;
            steamUGCService.SteamUGCDownloadItemResult -= this.SteamUGCService_SteamUGCDownloadItemResult;
        }
    }

    /// <summary>
    /// One-time setup per load. The publication handlers are added here and removed in OnUnload, so
    /// they stay attached while the screen is hidden. The subscription, runtime and Steam UGC
    /// handlers, in contrast, follow OnShow and OnHide.
    /// </summary>
    protected override System.Collections.IEnumerator OnLoad() {
        yield return base.OnLoad();
        this.setupAvailableGuiModuleDelegate = new AgeTransform.RefreshTableItem<GuiModule>(this.SetupAvailableGuiModule);
        this.setupEnabledGuiModuleDelegate = new AgeTransform.RefreshTableItem<GuiModule>(this.SetupEnabledGuiModule);
        this.setupModuleTagFilterDelegate = new AgeTransform.RefreshTableItem<string>(this.SetupModuleTag);
        this.setupGuiModulePlaylistsDelegate = new AgeTransform.RefreshTableItem<GuiModulePlaylist>(this.SetupGuiModulePlaylist);
        IRuntimeModulePublicationService publicationService = Cyrotor.Unity.Framework.Services.GetService<IRuntimeModulePublicationService>();
        if (publicationService != null) {
            publicationService.RuntimeModulePublicationProgress += this.RuntimeModulePublicationService_RuntimeModulePublicationProgress;
            publicationService.RuntimeModulePublicationSubmited += this.RuntimeModulePublicationService_RuntimeModulePublicationSubmited;
            publicationService.RuntimeModulePublicationSubmitionFailed += this.RuntimeModulePublicationService_RuntimeModulePublicationSubmitionFailed;
        }
        this.AvailableGuiModulesTable.ChildrenComparer = this;
    }

    /// <summary>
    /// Order matters here. The lists are cleared, the modules are loaded (which sets
    /// RuntimeModuleDatabase and VanillaModule), the filters are built, dragging starts, and the
    /// handlers are attached. A first refresh then runs with no playlist selected, and finally
    /// LoadModulePlaylistsAsync runs, which needs VanillaModule.
    /// </summary>
    protected override System.Collections.IEnumerator OnShow(params object[] parameters) {
        yield return base.OnShow(parameters);
        base.SetBreadcrumb(base.GuiService.GetGuiPanel<MenuMainScreen>().MenuBreadcrumb.Text);
        this.availableRuntimeModules.Clear();
        this.enabledModuleTags.Clear();
        this.availableGuiModules.Clear();
        this.enabledGuiModules.Clear();
        this.guiModulePlaylists.Clear();
        this.RefreshAvailableRuntimeModules();
        this.SetModuleTagFilters();
        this.updateDrag = true;
        base.StartCoroutine(this.UpdateDrag());
        IRuntimeModuleSubscriptionService subscriptionService = Cyrotor.Unity.Framework.Services.GetService<IRuntimeModuleSubscriptionService>();
        if (subscriptionService != null) {
            subscriptionService.ItemDownloadProgress += this.RuntimeModuleSubscriptionService_ItemDownloadProgress;
        }
        Cyrotor.Unity.Runtime.IRuntimeService runtimeService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Runtime.IRuntimeService>();
        if (runtimeService != null) {
            runtimeService.RuntimeModuleDatabaseUpdate += this.RuntimeService_RuntimeModuleDatabaseUpdate;
        }
        Cyrotor.Unity.Steam.ISteamUGCService steamUGCService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Steam.ISteamUGCService>();
        if (steamUGCService != null) {
            steamUGCService.SteamUGCRemoteStoragePublishedFileSubscribed += this.SteamUGCService_SteamUGCRemoteStoragePublishedFileSubscribed;
            steamUGCService.SteamUGCRemoteStoragePublishedFileUnsubscribed += this.SteamUGCService_SteamUGCRemoteStoragePublishedFileUnsubscribed;
            steamUGCService.SteamUGCItemUpdateSubmited += this.SteamUGCService_SteamUGCItemUpdateSubmited;
            steamUGCService.SteamUGCDownloadItemResult += this.SteamUGCService_SteamUGCDownloadItemResult;
        }
        this.RefreshContent();
        base.StartCoroutine(this.LoadModulePlaylistsAsync());
    }

    /// <summary>
    /// Undoes OnLoad: removes the comparer and the publication handlers, and drops the table
    /// callbacks before the base unload.
    /// </summary>
    protected override void OnUnload() {
        this.AvailableGuiModulesTable.ChildrenComparer = null;
        IRuntimeModulePublicationService publicationService = Cyrotor.Unity.Framework.Services.GetService<IRuntimeModulePublicationService>();
        if (publicationService != null) {
            publicationService.RuntimeModulePublicationProgress -= this.RuntimeModulePublicationService_RuntimeModulePublicationProgress;
            publicationService.RuntimeModulePublicationSubmited -= this.RuntimeModulePublicationService_RuntimeModulePublicationSubmited;
            publicationService.RuntimeModulePublicationSubmitionFailed -= this.RuntimeModulePublicationService_RuntimeModulePublicationSubmitionFailed;
        }
        this.setupGuiModulePlaylistsDelegate = null;
        this.setupModuleTagFilterDelegate = null;
        this.setupEnabledGuiModuleDelegate = null;
        this.setupAvailableGuiModuleDelegate = null;
        base.OnUnload();
    }

    /// <summary>
    /// Records the selected playlist's name and configuration URL in the registry. An anonymous
    /// playlist also stores its URL under AnonymousModulePlaylist so LoadModulePlaylistsAsync can
    /// rebuild it later. The screen hides on both branches. A playlist must be selected, and both
    /// the runtime and playlist services must exist.
    /// </summary>
    private void ActivateModulePlaylist() {
        Cyrotor.Unity.Framework.Application.Registry.SetValue(Application.Registers.LastModulePlaylistActivated, this.SelectedGuiModulePlaylist.Name);
        Cyrotor.Unity.Framework.Application.Registry.SetValue(Application.Registers.LastModulePlaylistActivatedUrl, ModulePlaylist.GetConfigurationUrl(this.SelectedGuiModulePlaylist.ModulePlaylist.Configuration));
        if (this.SelectedGuiModulePlaylist.ModulePlaylist.IsAnonymous) {
            Cyrotor.Unity.Framework.Application.Registry.SetValue(Application.Registers.AnonymousModulePlaylist, ModulePlaylist.GetConfigurationUrl(this.SelectedGuiModulePlaylist.ModulePlaylist.Configuration));
        }
        Cyrotor.Unity.Runtime.IRuntimeService runtimeService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Runtime.IRuntimeService>();
        IRuntimeModulePlaylistService playlistService = Cyrotor.Unity.Framework.Services.GetService<IRuntimeModulePlaylistService>();
        // When the module list differs from the running one, the runtime reloads with the new
        // configuration behind a loading screen starting at 0.9 progress. Otherwise only the
        // current playlist is updated, if it differs, and the main menu returns.
        if (this.CheckIfReloadRuntimeIsNeeded()) {
            playlistService.CurrentModulePlaylist = this.SelectedGuiModulePlaylist.ModulePlaylist;
            runtimeService.ReloadRuntime(this.SelectedGuiModulePlaylist.ModulePlaylist.Configuration);
            Cyrotor.Diagnostics.Progress.Clear();
            Cyrotor.Diagnostics.Progress.SetProgress(0.9f, "%LoadingRuntimeModules");
            object dontDisplayAnyLoadingTip = new LoadingScreen.DontDisplayAnyLoadingTip();
            base.GuiService.Show(typeof(LoadingScreen), new object[] {
                "GUI/DynamicBitmaps/Backdrop/Pov_Auriga",
                dontDisplayAnyLoadingTip
            });
        } else {
            if (playlistService.CurrentModulePlaylist != this.SelectedGuiModulePlaylist.ModulePlaylist) {
                playlistService.CurrentModulePlaylist = this.SelectedGuiModulePlaylist.ModulePlaylist;
            }
            base.GuiService.GetGuiPanel<MenuMainScreen>().Show(new object[0]);
        }
        this.Hide(false);
    }

    /// <summary>
    /// Creates one wrapper per available runtime module and marks it as uploading when a pending
    /// publication task has the same module name. It then adds a wrapper for each download that
    /// IsInstalled reports as not installed. The subscription service is read without a null check,
    /// so it has to be registered.
    /// </summary>
    private void BuildListOfAvailableModules() {
        this.availableGuiModules.Clear();
        for (int i = 0; i < this.availableRuntimeModules.Count; i++) {
            // The as cast yields a null module for a runtime module that is not a RuntimeModuleEx.
            GuiModule guiModule = new GuiModule(this.availableRuntimeModules[i] as Cyrotor.Unity.Runtime.RuntimeModuleEx);
            foreach (IRuntimeModulePublicationTask publicationTask in this.publicationTasks) {
                if (guiModule.Module.Name == publicationTask.RuntimeModule.Name) {
                    guiModule.IsUploading = true;
                }
            }
            this.availableGuiModules.Add(guiModule);
        }
        IRuntimeModuleSubscriptionService service = Cyrotor.Unity.Framework.Services.GetService<IRuntimeModuleSubscriptionService>();
        for (int j = 0; j < service.Downloads.Count; j++) {
            if (!service.IsInstalled(service.Downloads[j])) {
                this.availableGuiModules.Add(new GuiModule(service.Downloads[j]));
            }
        }
    }

    /// <summary>
    /// Finds the available wrapper whose Module is the same object as runtimeModule. A null
    /// runtimeModule, or a module that is not among the available wrappers, returns false with a
    /// null wrapper.
    /// </summary>
    private bool CheckIfModuleIsAvailable(Cyrotor.Unity.Runtime.RuntimeModuleEx runtimeModule, out GuiModule guiModule) {
        if (runtimeModule != null) {
            foreach (GuiModule availableGuiModule in this.availableGuiModules) {
                if (availableGuiModule.Module != null && availableGuiModule.Module == runtimeModule) {
                    guiModule = availableGuiModule;
                    return true;
                }
            }
        }
        guiModule = null;
        return false;
    }

    /// <summary>
    /// Compares module names position by position. For example, current [V, A] against selected [V,
    /// B] gives true, [V, A] against [V, A, B] gives true (different length), and [A, B] against
    /// [B, A] gives true (order counts). Matching lists give false. With no current playlist, only
    /// a playlist not named VanillaModulePlaylist needs a reload.
    /// </summary>
    private bool CheckIfReloadRuntimeIsNeeded() {
        IRuntimeModulePlaylistService service = Cyrotor.Unity.Framework.Services.GetService<IRuntimeModulePlaylistService>();
        ModulePlaylist currentModulePlaylist = service.CurrentModulePlaylist;
        ModulePlaylist selectedModulePlaylist = this.SelectedGuiModulePlaylist.ModulePlaylist;
        bool reloadNeeded = false;
        if (currentModulePlaylist == null && selectedModulePlaylist.Name != "VanillaModulePlaylist") {
            reloadNeeded = true;
        } else if (currentModulePlaylist != null) {
            if (currentModulePlaylist.Configuration.Length == selectedModulePlaylist.Configuration.Length) {
                for (int i = 0; i < currentModulePlaylist.Configuration.Length; i++) {
                    if (currentModulePlaylist.Configuration[i].ModuleName != selectedModulePlaylist.Configuration[i].ModuleName) {
                        reloadNeeded = true;
                    }
                }
            } else {
                reloadNeeded = true;
            }
        }
        return reloadNeeded;
    }

    /// <summary>
    /// Only a Yes answer leaves the screen. It clears modified first, so the screen does not prompt
    /// again on the way out.
    /// </summary>
    private void DoCancelRequest(object sender, MessagePanelResultEventArgs e) {
        if (e.Result == MessagePanelResult.Yes) {
            this.modified = false;
            base.GuiService.GetGuiPanel<MenuMainScreen>().ShowWhenFinishedHiding(new object[0]);
        }
    }

    /// <summary>
    /// Turns on the toggle of each card whose playlist is the selected object and turns the others
    /// off. When the selection is null, or is an anonymous playlist with no card, no card is left
    /// on.
    /// </summary>
    private void EnforceRadio() {
        for (int i = 0; i < this.GuiModulePlaylistsTable.GetChildren().Count; i++) {
            ModulePlaylistCard modulePlaylistCard = this.GuiModulePlaylistsTable.GetChildren()[i].GetComponent<ModulePlaylistCard>();
            modulePlaylistCard.CardSelect.State = (modulePlaylistCard.GuiModulePlaylist == this.SelectedGuiModulePlaylist);
        }
    }

    /// <summary>
    /// Polls once per frame until the show animation ends, then repeats the cancel request, which
    /// then takes the non-showing path.
    /// </summary>
    private System.Collections.IEnumerator HandleCancelRequestWhenShowingFinished() {
        while (base.IsShowing) {
            yield return null;
        }
        this.HandleCancelRequest();
    }

    /// <summary>
    /// Disables validate and save while playlists load, creates the vanilla playlist, and records
    /// vanilla as the last activated playlist on first use. It then loads the saved playlists and
    /// reselects the last one. If nothing matches, the selection stays null. The buttons are
    /// re-enabled at the end.
    /// </summary>
    private System.Collections.IEnumerator LoadModulePlaylistsAsync() {
        this.ValidateButton.AgeTransform.Enable = false;
        this.SaveButton.AgeTransform.Enable = false;
        this.VanillaGuiModulePlaylist = new GuiModulePlaylist(ModulePlaylist.GetVanillaModulePlaylist(this.VanillaModule));
        if (!Cyrotor.Unity.Framework.Application.Registry.ContainsKey(Application.Registers.LastModulePlaylistActivated)) {
            Cyrotor.Unity.Framework.Application.Registry.SetValue(Application.Registers.LastModulePlaylistActivated, this.VanillaGuiModulePlaylist.Name);
            Cyrotor.Unity.Framework.Application.Registry.SetValue(Application.Registers.LastModulePlaylistActivatedUrl, ModulePlaylist.GetConfigurationUrl(this.VanillaGuiModulePlaylist.ModulePlaylist.Configuration));
        }
        // Passing true skips the refresh inside the loader, because this method refreshes once the
        // selection is restored.
        yield return base.StartCoroutine(this.RefreshGuiPlaylistsAsync(true));
        string lastModulePlaylistName = Cyrotor.Unity.Framework.Application.Registry.GetValue(Application.Registers.LastModulePlaylistActivated);
        // An anonymous playlist has no file. It is rebuilt from the configuration URL saved by
        // ActivateModulePlaylist and then repaired.
        if (Cyrotor.Unity.Framework.Application.Registry.ContainsKey(Application.Registers.AnonymousModulePlaylist) && lastModulePlaylistName == "AnonymousModulePlaylist") {
            ModulePlaylist anonymousPlaylist = ModulePlaylist.GetAnonymousModulePlaylist(Cyrotor.Unity.Framework.Application.Registry.GetValue(Application.Registers.AnonymousModulePlaylist));
            anonymousPlaylist.RepairPlaylistIfInvalid();
            this.SelectedGuiModulePlaylist = new GuiModulePlaylist(anonymousPlaylist);
        } else {
            // The loop does not stop at the first match, so if several playlists share the name
            // the last one wins. Each assignment runs SwitchGuiModulePlaylist.
            foreach (GuiModulePlaylist guiModulePlaylist in this.guiModulePlaylists) {
                if (guiModulePlaylist.Name == lastModulePlaylistName) {
                    this.SelectedGuiModulePlaylist = guiModulePlaylist;
                }
            }
        }
        this.ValidateButton.AgeTransform.Enable = true;
        this.SaveButton.AgeTransform.Enable = true;
        this.RefreshContent();
    }

    private void OnCancelCB(UnityEngine.GameObject obj = null) {
        this.HandleCancelRequest();
    }

    /// <summary>
    /// SwitchGuiModulePlaylist is called directly because assigning the same playlist through the
    /// setter would do nothing. This reloads the saved configuration and drops the edits. With
    /// nothing selected, it falls back to vanilla.
    /// </summary>
    private void OnCancelModificationsCB(UnityEngine.GameObject obj = null) {
        if (this.SelectedGuiModulePlaylist != null) {
            this.SwitchGuiModulePlaylist(this.SelectedGuiModulePlaylist);
        } else {
            this.SelectedGuiModulePlaylist = this.VanillaGuiModulePlaylist;
        }
        this.RefreshContent();
    }

    /// <summary>
    /// Appends the clicked module and marks the list as edited. If vanilla was selected, the
    /// selection is cleared without reverting the list. The info panel then shows the anonymous
    /// entry, and save and validate treat the list as an unsaved configuration.
    /// </summary>
    private void OnClickAvailableLineCB(UnityEngine.GameObject obj) {
        AgeControlButton ageControlButton = obj.GetComponent<AgeControlButton>();
        ModuleLine moduleLine = ageControlButton.OnActivateDataObject as ModuleLine;
        this.modified = true;
        this.enabledGuiModules.Add(moduleLine.GuiModule);
        if (this.SelectedGuiModulePlaylist != null && this.SelectedGuiModulePlaylist.ModulePlaylist.Name == "VanillaModulePlaylist") {
            this.SelectedGuiModulePlaylist = null;
        }
        this.RefreshContent();
    }

    /// <summary>
    /// Removes the clicked module's wrapper, matched by List.Remove, and marks the list as edited.
    /// </summary>
    private void OnClickEnabledLineCB(UnityEngine.GameObject obj) {
        AgeControlButton ageControlButton = obj.GetComponent<AgeControlButton>();
        ModuleLine moduleLine = ageControlButton.OnActivateDataObject as ModuleLine;
        this.modified = true;
        this.enabledGuiModules.Remove(moduleLine.GuiModule);
        this.RefreshContent();
    }

    /// <summary>
    /// Acts only on Ok. If the deleted playlist is the selected one, vanilla is selected first,
    /// which loads its configuration. The playlist then leaves the list, and its file is deleted if
    /// it exists. For example, FileName MyMods maps to MyMods.xml in the user playlist folder.
    /// </summary>
    private void OnConfirmDeleteModulePlaylist(object sender, MessagePanelResultEventArgs e) {
        if (e.Result == MessagePanelResult.Ok) {
            AgeControlButton ageControlButton = this.selection.GetComponent<AgeControlButton>();
            ModulePlaylistCard card = ageControlButton.OnActivateDataObject as ModulePlaylistCard;
            GuiModulePlaylist guiModulePlaylist = card.GuiModulePlaylist;
            if (guiModulePlaylist == this.SelectedGuiModulePlaylist) {
                this.SelectedGuiModulePlaylist = this.VanillaGuiModulePlaylist;
            }
            this.guiModulePlaylists.Remove(guiModulePlaylist);
            string playlistFilePath = System.IO.Path.Combine(ModulePlaylist.ModulePlaylistUserDirectory, string.Format("{0}.xml", guiModulePlaylist.ModulePlaylist.FileName));
            if (System.IO.File.Exists(playlistFilePath)) {
                System.IO.File.Delete(playlistFilePath);
            }
            this.RefreshContent();
        }
    }

    /// <summary>
    /// Puts the selected playlist into the slot recorded by SaveOrCreateSelectedModulePlaylist,
    /// writes its file, clears modified and closes the creation panel.
    /// </summary>
    private void OnConfirmOverwriteModulePlaylist(object sender, MessagePanelResultEventArgs e) {
        if (e.Result == MessagePanelResult.Ok) {
            this.guiModulePlaylists[this.tempGuiModulePlaylistIndex] = this.SelectedGuiModulePlaylist;
            base.StartCoroutine(this.SaveModulePlaylistAsync(this.SelectedGuiModulePlaylist.ModulePlaylist));
            this.modified = false;
            base.GuiService.GetGuiPanel<CreateModulePlaylistModalPanel>().HandleCancelRequest();
            this.RefreshContent();
        }
    }

    /// <summary>
    /// Builds an anonymous playlist from the current list. Selecting it runs
    /// SwitchGuiModulePlaylist, which rebuilds the enabled list from that configuration and clears
    /// modified, before the playlist is activated.
    /// </summary>
    private void OnActivateWithoutSavePlaylist(object sender, MessagePanelResultEventArgs e) {
        if (e.Result == MessagePanelResult.Ok) {
            GuiModulePlaylist anonymousPlaylist = new GuiModulePlaylist(ModulePlaylist.GetAnonymousModulePlaylist(this.CurrentModuleConfiguration));
            this.SelectedGuiModulePlaylist = anonymousPlaylist;
            this.SelectedGuiModulePlaylist = anonymousPlaylist;
            this.ActivateModulePlaylist();
        }
    }

    /// <summary>
    /// On Ok, the card's toggle is turned on. Picking the already selected card discards the edits,
    /// while picking another card loads that playlist through the setter. On Cancel, the toggle is
    /// turned back off and the refresh restores the previous card. The pending selection is cleared
    /// in every case.
    /// </summary>
    private void OnConfirmSelectModulePlaylist(object sender, MessagePanelResultEventArgs e) {
        if (e.Result == MessagePanelResult.Ok && this.selection != null) {
            AgeControlToggle ageControlToggle = this.selection.GetComponent<AgeControlToggle>();
            ModulePlaylistCard modulePlaylistCard = ageControlToggle.OnSwitchDataObject as ModulePlaylistCard;
            ageControlToggle.State = true;
            if (this.SelectedGuiModulePlaylist == modulePlaylistCard.GuiModulePlaylist) {
                this.OnCancelModificationsCB(null);
            } else {
                this.SelectedGuiModulePlaylist = modulePlaylistCard.GuiModulePlaylist;
                this.RefreshContent();
            }
        }
        if (e.Result == MessagePanelResult.Cancel) {
            AgeControlToggle ageControlToggle = this.selection.GetComponent<AgeControlToggle>();
            ageControlToggle.State = false;
            this.RefreshContent();
        }
        this.selection = null;
    }

    /// <summary>
    /// Acts only on Ok. It opens the share panel for the stored line in create mode, not update
    /// mode.
    /// </summary>
    private void OnConfirmShareModulePreviouslyDeleted(object sender, MessagePanelResultEventArgs e) {
        if (e.Result == MessagePanelResult.Ok && this.selection != null) {
            this.OpenShareModuleModalPanel(this.selection.GetComponent<ExtendedModuleLine>(), false);
        }
    }

    /// <summary>
    /// Acts only on Ok. It unsubscribes by the module's published file ID when the subscription
    /// service exists, then refreshes.
    /// </summary>
    private void OnConfirmUnsubscribeModule(object sender, MessagePanelResultEventArgs e) {
        if (e.Result == MessagePanelResult.Ok && this.selection != null) {
            AgeControlButton ageControlButton = this.selection.GetComponent<AgeControlButton>();
            ModuleLine moduleLine = ageControlButton.OnActivateDataObject as ModuleLine;
            Cyrotor.Unity.Runtime.RuntimeModuleEx module = moduleLine.GuiModule.Module;
            IRuntimeModuleSubscriptionService service = Cyrotor.Unity.Framework.Services.GetService<IRuntimeModuleSubscriptionService>();
            if (service != null) {
                service.Unsubscribe(module.PublishedFileId);
            }
            this.RefreshContent();
        }
        this.selection = null;
    }

    /// <summary>
    /// Opens the info panel with the GuiModule of the clicked line.
    /// </summary>
    private void OnMoreInfoModuleCB(UnityEngine.GameObject obj) {
        AgeControlButton ageControlButton = obj.GetComponent<AgeControlButton>();
        ModuleLine moduleLine = ageControlButton.OnActivateDataObject as ModuleLine;
        base.GuiService.Show(typeof(MoreInfoModuleModalPanel), new object[] {
            moduleLine.GuiModule
        });
    }

    /// <summary>
    /// Opens the overlay web page for this application's workshop, built from
    /// Application.SteamAppID.
    /// </summary>
    private void OnOpenWorkshopCB(UnityEngine.GameObject obj) {
        Cyrotor.Interop.Steamworks.SteamFriends steamFriends = Cyrotor.Interop.Steamworks.SteamAPI.SteamFriends;
        steamFriends.ActivateGameOverlayToWebPage("http://steamcommunity.com/app/" + Application.SteamAppID.ToString() + "/workshop/");
    }

    /// <summary>
    /// Drops the finished task and tells the line of the first available module that is the same
    /// object as the task's module. Wrappers without a module, such as pending downloads, are
    /// skipped.
    /// </summary>
    private void OnPublicationComplete(IRuntimeModulePublicationTask publicationTask) {
        this.publicationTasks.Remove(publicationTask);
        for (int i = 0; i < this.availableGuiModules.Count; i++) {
            if (this.availableGuiModules[i].Module != null) {
                if (this.availableGuiModules[i].Module == publicationTask.RuntimeModule) {
                    ExtendedModuleLine extendedModuleLine = this.availableGuiModules[i].ModuleLine as ExtendedModuleLine;
                    extendedModuleLine.OnPublicationComplete(null, null);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// A new, anonymous or vanilla selection opens the creation panel with null as the second
    /// parameter. A named playlist is passed to the panel instead.
    /// </summary>
    private void OnSaveAsCB(UnityEngine.GameObject obj) {
        if (this.SelectedGuiModulePlaylist == null || this.SelectedGuiModulePlaylist.ModulePlaylist.IsAnonymous || this.SelectedGuiModulePlaylist.ModulePlaylist.IsVanilla) {
            base.GuiService.Show(typeof(CreateModulePlaylistModalPanel), new object[] {
                this.enabledGuiModules,
                null
            });
        } else {
            base.GuiService.Show(typeof(CreateModulePlaylistModalPanel), new object[] {
                this.enabledGuiModules,
                this.SelectedGuiModulePlaylist.ModulePlaylist
            });
        }
    }

    /// <summary>
    /// A named playlist gets the current configuration and is saved under its own name. The save
    /// finds that name and asks for overwrite confirmation. Any other selection goes to Save As.
    /// </summary>
    private void OnSaveCB(UnityEngine.GameObject obj) {
        if (this.SelectedGuiModulePlaylist != null && !this.SelectedGuiModulePlaylist.ModulePlaylist.IsVanilla && !this.SelectedGuiModulePlaylist.ModulePlaylist.IsAnonymous) {
            this.SelectedGuiModulePlaylist.ModulePlaylist.Configuration = this.CurrentModuleConfiguration;
            this.SaveOrCreateSelectedModulePlaylist(false);
        } else {
            this.OnSaveAsCB(obj);
        }
    }

    /// <summary>
    /// With unsaved edits, asks before switching. Otherwise the Ok path runs at once.
    /// </summary>
    private void OnSelectModulePlaylistCB(UnityEngine.GameObject obj) {
        this.selection = obj;
        if (this.selection != null) {
            if (this.modified) {
                MessagePanel.Instance.Show("%ConfirmSwitchModulePlaylist", "%Confirmation", MessagePanelButtons.OkCancel, new MessagePanel.EventHandler(this.OnConfirmSelectModulePlaylist), MessagePanelType.IMPORTANT, new MessagePanelButton[0]);
            } else {
                this.OnConfirmSelectModulePlaylist(this, new MessagePanelResultEventArgs(MessagePanelResult.Ok));
                this.selection = null;
            }
        }
    }

    private void OnShareModuleCB(UnityEngine.GameObject obj) {
        AgeControlButton ageControlButton = obj.GetComponent<AgeControlButton>();
        this.OpenShareModuleModalPanel(ageControlButton.OnActivateDataObject, false);
    }

    /// <summary>
    /// Keeps the type and folder categories one-choice-only. For example, turning on Conversion
    /// while Standalone is selected removes Standalone from the enabled tags, turns its toggle off,
    /// hides its checkbox and makes Conversion the selected type. Other tags combine freely.
    /// Turning a tag off clears the category selection when that tag was the one selected.
    /// </summary>
    private void OnToggleModuleTagFilter(ModuleTagFilter moduleTagFilter) {
        string tag = moduleTagFilter.Tag;
        if (moduleTagFilter.Toggle.State) {
            this.enabledModuleTags.Add(tag);
            if (this.moduleTypeModuleTags.Contains(tag)) {
                if (this.SelectedModuleTypeTag != null) {
                    this.enabledModuleTags.Remove(this.SelectedModuleTypeTag);
                    ModuleTagFilter[] moduleTypeFilters = this.ModuleTypeFiltersTable.GetComponentsInChildren<ModuleTagFilter>();
                    for (int i = 0; i < moduleTypeFilters.Length; i++) {
                        ModuleTagFilter moduleTypeFilter = moduleTypeFilters[i];
                        if (moduleTypeFilter.Tag == this.SelectedModuleTypeTag) {
                            // The chained assignment sets both the toggle state and the checkbox
                            // visibility to false.
                            moduleTypeFilter.Toggle.State = (moduleTypeFilter.CheckBox.Visible = false);
                        }
                    }
                }
                this.SelectedModuleTypeTag = tag;
            }
            if (this.folderModuleTags.Contains(tag)) {
                if (this.SelectedFolderTag != null) {
                    this.enabledModuleTags.Remove(this.SelectedFolderTag);
                    ModuleTagFilter[] folderFilters = this.FolderFiltersTable.GetComponentsInChildren<ModuleTagFilter>();
                    for (int j = 0; j < folderFilters.Length; j++) {
                        ModuleTagFilter folderFilter = folderFilters[j];
                        if (folderFilter.Tag == this.SelectedFolderTag) {
                            folderFilter.Toggle.State = (folderFilter.CheckBox.Visible = false);
                        }
                    }
                }
                this.SelectedFolderTag = tag;
            }
        } else {
            this.enabledModuleTags.Remove(tag);
            if (tag == this.SelectedModuleTypeTag) {
                this.SelectedModuleTypeTag = null;
            }
            if (tag == this.SelectedFolderTag) {
                this.SelectedFolderTag = null;
            }
        }
        this.RefreshContent();
    }

    /// <summary>
    /// The line is stored before the prompt because the confirm handler reads it back.
    /// </summary>
    private void OnUnsubscribeModuleCB(UnityEngine.GameObject obj) {
        this.selection = obj;
        MessagePanel.Instance.Show("%ConfirmUnsubscribeModule", "%Confirmation", MessagePanelButtons.OkCancel, new MessagePanel.EventHandler(this.OnConfirmUnsubscribeModule), MessagePanelType.IMPORTANT, new MessagePanelButton[0]);
    }

    /// <summary>
    /// The card is stored before the prompt because OnConfirmDeleteModulePlaylist reads it back.
    /// </summary>
    private void OnDeleteModulePlaylistCB(UnityEngine.GameObject obj) {
        this.selection = obj;
        MessagePanel.Instance.Show("%ConfirmDeleteModulePlaylist", "%Confirmation", MessagePanelButtons.OkCancel, new MessagePanel.EventHandler(this.OnConfirmDeleteModulePlaylist), MessagePanelType.IMPORTANT, new MessagePanelButton[0]);
    }

    /// <summary>
    /// Same as sharing, but opens the panel in update mode.
    /// </summary>
    private void OnUpdateModuleCB(UnityEngine.GameObject obj) {
        AgeControlButton ageControlButton = obj.GetComponent<AgeControlButton>();
        this.OpenShareModuleModalPanel(ageControlButton.OnActivateDataObject, true);
    }

    /// <summary>
    /// With no selection or an anonymous one, activates a new anonymous playlist built from the
    /// list. Vanilla becomes anonymous only if it was edited. An edited named playlist asks for
    /// confirmation first and returns, while an unedited one activates as it is saved.
    /// </summary>
    private void OnValidateCB(UnityEngine.GameObject obj = null) {
        if (this.SelectedGuiModulePlaylist == null || this.SelectedGuiModulePlaylist.ModulePlaylist.IsAnonymous) {
            this.SelectedGuiModulePlaylist = new GuiModulePlaylist(ModulePlaylist.GetAnonymousModulePlaylist(this.CurrentModuleConfiguration));
        } else {
            if (this.SelectedGuiModulePlaylist.ModulePlaylist.IsVanilla) {
                if (this.modified) {
                    this.SelectedGuiModulePlaylist = new GuiModulePlaylist(ModulePlaylist.GetAnonymousModulePlaylist(this.CurrentModuleConfiguration));
                }
            } else {
                if (this.modified) {
                    MessagePanel.Instance.Show("%ActivateWithoutSavePlaylist", "%Confirmation", MessagePanelButtons.OkCancel, new MessagePanel.EventHandler(this.OnActivateWithoutSavePlaylist), MessagePanelType.IMPORTANT, new MessagePanelButton[0]);
                    return;
                }
            }
        }
        this.ActivateModulePlaylist();
    }

    private void OpenShareModuleModalPanel(object moduleLine, bool isUpdateMode) {
        base.GuiService.Show(typeof(ShareModuleModalPanel), new object[] {
            moduleLine,
            isUpdateMode
        });
    }

    /// <summary>
    /// Loads the module database and picks as vanilla the first standalone whose name matches the
    /// runtime service's vanilla name, or null when there is no service. It copies the rest into
    /// the available list. Modules with at most two tags get the Other tag added to their own tag
    /// collection; for example, a module tagged [Extension, UGC] gains Other.
    /// </summary>
    private void RefreshAvailableRuntimeModules() {
        this.RuntimeModuleDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<Cyrotor.Unity.Runtime.RuntimeModule>(true);
        Cyrotor.Unity.Runtime.IRuntimeService service = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Runtime.IRuntimeService>();
        if (service != null) {
            this.VanillaModule = System.Linq.Enumerable.FirstOrDefault<Cyrotor.Unity.Runtime.RuntimeModule>(this.RuntimeModuleDatabase, (Cyrotor.Unity.Runtime.RuntimeModule module) => module.Type == Cyrotor.Unity.Runtime.RuntimeModuleType.Standalone && module.Name == service.VanillaModuleName);
        }
        this.availableRuntimeModules = System.Linq.Enumerable.ToList<Cyrotor.Unity.Runtime.RuntimeModule>(this.RuntimeModuleDatabase);
        this.availableRuntimeModules.Remove(this.VanillaModule);
        for (int i = 0; i < this.availableRuntimeModules.Count; i++) {
            if (this.availableRuntimeModules[i].Tags.Length <= 2) {
                this.availableRuntimeModules[i].Tags.AddTag(RuntimeModuleTags.Other.ToString());
            }
        }
    }

    /// <summary>
    /// Cancel is enabled only while there are edits. Save is enabled with edits or while an
    /// anonymous playlist is selected. Validate is always enabled.
    /// </summary>
    private void RefreshButtons() {
        this.CancelModificationsButton.AgeTransform.Enable = this.modified;
        this.SaveButton.AgeTransform.Enable = (this.modified || (this.SelectedGuiModulePlaylist != null && this.SelectedGuiModulePlaylist.ModulePlaylist.IsAnonymous));
        this.ValidateButton.AgeTransform.Enable = true;
    }

    /// <summary>
    /// Puts vanilla first, then one playlist per top-level .xml file that contains an element named
    /// after the ModulePlaylist type; other files are skipped. Each loaded playlist is repaired.
    /// When not initializing, it refreshes and turns on the card whose name matches the selection,
    /// matching by name because reloaded playlists are new objects. It runs to completion on its
    /// first step.
    /// </summary>
    private System.Collections.IEnumerator RefreshGuiPlaylistsAsync(bool isInit = false) {
        this.guiModulePlaylists.Clear();
        this.guiModulePlaylists.Add(this.VanillaGuiModulePlaylist);
        System.IO.DirectoryInfo modPlaylistsFolder = new System.IO.DirectoryInfo(ModulePlaylist.ModulePlaylistUserDirectory);
        if (modPlaylistsFolder.Exists) {
            System.IO.FileInfo[] files = modPlaylistsFolder.GetFiles("*.xml", System.IO.SearchOption.TopDirectoryOnly);
            if (files != null && files.Length > 0) {
                foreach (System.IO.FileInfo file in files) {
                    System.Xml.XmlReaderSettings xmlReaderSettings = new System.Xml.XmlReaderSettings {
                        CloseInput = true
                    };
                    // CloseInput makes disposing the reader also close the file stream opened
                    // here.
                    using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(file.OpenRead(), xmlReaderSettings)) {
                        if (reader.ReadToFollowing(typeof(ModulePlaylist).ToString())) {
                            ModulePlaylist modulePlaylist = new ModulePlaylist(reader);
                            modulePlaylist.RepairPlaylistIfInvalid();
                            this.guiModulePlaylists.Add(new GuiModulePlaylist(modulePlaylist));
                        }
                    }
                }
            }
        }
        if (!isInit) {
            this.RefreshContent();
            ModulePlaylistCard[] playlistCards = this.GuiModulePlaylistsTable.GetComponentsInChildren<ModulePlaylistCard>();
            for (int i = 0; i < playlistCards.Length; i++) {
                if (this.SelectedGuiModulePlaylist != null && this.SelectedGuiModulePlaylist.Name == playlistCards[i].GuiModulePlaylist.Name) {
                    playlistCards[i].CardSelect.State = true;
                    break;
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Shows the selected playlist's title, description and portrait. With no selection, it shows
    /// the AnonymousModulePlaylist GUI element if one is defined; otherwise the labels keep their
    /// previous text.
    /// </summary>
    private void RefreshModulePlaylistInfo() {
        if (this.SelectedGuiModulePlaylist != null) {
            this.ModulePlaylistInfoTitle.Text = this.SelectedGuiModulePlaylist.Title;
            this.ModulePlaylistInfoDescription.Text = this.SelectedGuiModulePlaylist.Description;
            this.ModulePlaylistInfoPortrait.Image = this.SelectedGuiModulePlaylist.Portrait;
        } else {
            Cyrotor.Unity.Gui.IGuiPanelHelper instance = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Gui.IGuiService>().GuiPanelHelper;
            Cyrotor.Unity.Gui.GuiElement guiElement;
            if (instance.TryGetGuiElement(new Cyrotor.StaticString("AnonymousModulePlaylist"), out guiElement)) {
                this.ModulePlaylistInfoTitle.Text = guiElement.Title;
                this.ModulePlaylistInfoDescription.Text = guiElement.Description;
                this.ModulePlaylistInfoPortrait.Image = AgeManager.Instance.FindDynamicTexture(guiElement.Icons.Default, false);
            }
        }
    }

    /// <summary>
    /// The workshop button swaps with its no-modules variant and the empty label, depending on
    /// whether any available module exists.
    /// </summary>
    private void RefreshNoModuleDisplay() {
        bool hasAvailableModules = 0 < this.availableGuiModules.Count;
        this.OpenWorkshopButton.Visible = hasAvailableModules;
        this.OpenWorkshopButtonNoModules.Visible = (this.NoAvailableModulesLabel.Visible = !hasAvailableModules);
        for (int i = 0; i < this.HideIfNoModules.Length; i++) {
            this.HideIfNoModules[i].Visible = hasAvailableModules;
        }
    }

    /// <summary>
    /// Collects the tags of available modules that are names defined in RuntimeModuleTags and are
    /// not already in the type or folder categories, without duplicates. The result is then sorted.
    /// Tags that are not enum names never get a filter.
    /// </summary>
    private void RefreshOtherModuleTagFilters() {
        this.otherModuleTags.Clear();
        for (int i = 0; i < this.availableRuntimeModules.Count; i++) {
            for (int j = 0; j < this.availableRuntimeModules[i].Tags.Length; j++) {
                string stringTag = (string)this.availableRuntimeModules[i].Tags[j];
                if (System.Enum.IsDefined(typeof(RuntimeModuleTags), stringTag) && !this.moduleTypeModuleTags.Contains(stringTag) && !this.folderModuleTags.Contains(stringTag) && !this.otherModuleTags.Contains(stringTag)) {
                    this.otherModuleTags.Add(stringTag);
                }
            }
        }
        this.otherModuleTags.Sort();
    }

    /// <summary>
    /// Reloads the modules, then restarts the playlist loader by name. Stopping by name only
    /// affects coroutines that were started by name.
    /// </summary>
    private void RuntimeService_RuntimeModuleDatabaseUpdate(object sender, Cyrotor.Unity.Runtime.RuntimeModuleDatabaseUpdateEventArgs e) {
        this.RefreshAvailableRuntimeModules();
        base.StopCoroutine("RefreshGuiPlaylistsAsync");
        base.StartCoroutine("RefreshGuiPlaylistsAsync", false);
    }

    /// <summary>
    /// Logs progress, using the shorter message when the total byte count is zero. The first report
    /// for a task records it and refreshes so the module's line shows as uploading. Every report
    /// then forwards the progress to that line.
    /// </summary>
    private void RuntimeModulePublicationService_RuntimeModulePublicationProgress(object sender, RuntimeModulePublicationProgressEventArgs e) {
        if (e.RuntimeModulePublicationTask.BytesTotal != 0uL) {
            Cyrotor.Diagnostics.Log("Publication progress reported! for runtime module '{0}': status is '{1}' with {2} byte(s) processed out of {3}...", new object[] {
                e.RuntimeModulePublicationTask.RuntimeModule.Name,
                e.RuntimeModulePublicationTask.ItemUpdateStatus,
                e.RuntimeModulePublicationTask.BytesProcessed,
                e.RuntimeModulePublicationTask.BytesTotal
            });
        } else {
            Cyrotor.Diagnostics.Log("Publication progress reported! for runtime module '{0}': status is '{1}'.", new object[] {
                e.RuntimeModulePublicationTask.RuntimeModule.Name,
                e.RuntimeModulePublicationTask.ItemUpdateStatus
            });
        }
        if (!this.publicationTasks.Contains(e.RuntimeModulePublicationTask)) {
            this.publicationTasks.Add(e.RuntimeModulePublicationTask);
            this.RefreshContent();
        }
        this.UpdatePublicationTask(e.RuntimeModulePublicationTask);
    }

    /// <summary>
    /// Finishes the task on the module line, then refreshes so the line is no longer marked as
    /// uploading.
    /// </summary>
    private void RuntimeModulePublicationService_RuntimeModulePublicationSubmited(object sender, RuntimeModulePublicationSubmitedEventArgs e) {
        Cyrotor.Diagnostics.Log("Publication complete! for runtime module '{0}'.", new object[] {
            e.RuntimeModulePublicationTask.RuntimeModule.Name
        });
        this.OnPublicationComplete(e.RuntimeModulePublicationTask);
        this.RefreshContent();
    }

    /// <summary>
    /// Finishes the task in the same way as a success. A FileNotFound result also looks up the
    /// first available module with the same name and, if it has a line, shows a notice whose
    /// confirmation reopens the share panel in create mode.
    /// </summary>
    private void RuntimeModulePublicationService_RuntimeModulePublicationSubmitionFailed(object sender, RuntimeModulePublicationSubmitionFailedEventArgs e) {
        Cyrotor.Diagnostics.Log("Publication failed! for runtime module '{0}'.", new object[] {
            e.RuntimeModulePublicationTask.RuntimeModule.Name
        });
        this.OnPublicationComplete(e.RuntimeModulePublicationTask);
        this.RefreshContent();
        if (e.Result == Cyrotor.Interop.Steamworks.EResult.FileNotFound) {
            ExtendedModuleLine extendedModuleLine = null;
            for (int i = 0; i < this.availableGuiModules.Count; i++) {
                if (this.availableGuiModules[i].Module.Name == e.RuntimeModulePublicationTask.RuntimeModule.Name) {
                    extendedModuleLine = (this.availableGuiModules[i].ModuleLine as ExtendedModuleLine);
                    break;
                }
            }
            if (extendedModuleLine != null) {
                this.selection = extendedModuleLine.gameObject;
                MessagePanel.Instance.Show("%WarningShareModulePreviouslyDeleted", "%Confirmation", MessagePanelButtons.Ok, new MessagePanel.EventHandler(this.OnConfirmShareModulePreviouslyDeleted), MessagePanelType.INFORMATIVE, new MessagePanelButton[0]);
            }
        }
    }

    /// <summary>
    /// Forwards the byte counts to every downloading line whose published file ID matches the
    /// event.
    /// </summary>
    private void RuntimeModuleSubscriptionService_ItemDownloadProgress(object sender, ItemDownloadProgressEventArgs e) {
        for (int i = 0; i < this.availableGuiModules.Count; i++) {
            if (this.availableGuiModules[i].IsDownloading && this.availableGuiModules[i].DownloadingModuleID == e.PublishedFileId) {
                this.availableGuiModules[i].ModuleLine.RefreshDownloadProgress(e.BytesDownloaded, e.BytesTotal);
            }
        }
    }

    /// <summary>
    /// Writes UTF-8, indented XML with a declaration. The root element is named after the
    /// ModulePlaylist type, and the playlist serializes itself inside it. This is the element
    /// RefreshGuiPlaylistsAsync searches for when it loads.
    /// </summary>
    private void SaveModulePlaylist(string outputFileName, ModulePlaylist modulePlaylist) {
        if (outputFileName == null) {
            throw new System.ArgumentNullException("outputFileName");
        }
        if (modulePlaylist == null) {
            throw new System.ArgumentNullException("ModulePlaylist");
        }
        System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings {
            Encoding = System.Text.Encoding.UTF8,
            Indent = true,
            IndentChars = "  ",
            NewLineChars = "\r\n",
            NewLineHandling = System.Xml.NewLineHandling.Replace,
            OmitXmlDeclaration = false,
            CloseOutput = true
        };
        using (System.Xml.XmlWriter xmlWriter = System.Xml.XmlWriter.Create(outputFileName, settings)) {
            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement(typeof(ModulePlaylist).ToString());
            System.Xml.Serialization.IXmlSerializable xmlSerializable = modulePlaylist;
            xmlSerializable.WriteXml(xmlWriter);
            xmlWriter.WriteEndElement();
        }
        this.SelectedGuiModulePlaylist.ModulePlaylist.RepairPlaylistIfInvalid();
    }

    /// <summary>
    /// The target path is FileName plus .xml in the user playlist folder. The folder is created if
    /// it is missing. The write is synchronous, so the coroutine completes on its first step.
    /// </summary>
    private System.Collections.IEnumerator SaveModulePlaylistAsync(ModulePlaylist modulePlaylist) {
        string outputFileName = System.IO.Path.Combine(ModulePlaylist.ModulePlaylistUserDirectory, string.Format("{0}.xml", modulePlaylist.FileName));
        if (string.IsNullOrEmpty(outputFileName)) {
            throw new System.ArgumentException("outputFileName");
        }
        string path = System.IO.Path.GetDirectoryName(outputFileName);
        if (!System.IO.Directory.Exists(path)) {
            System.IO.Directory.CreateDirectory(path);
        }
        this.SaveModulePlaylist(outputFileName, modulePlaylist);
        yield break;
    }

    /// <summary>
    /// If a playlist with the same name exists, records its index and either overwrites it directly
    /// (forceOverwrite) or asks first. Otherwise it appends the playlist, writes its file, clears
    /// modified, closes the creation panel and refreshes.
    /// </summary>
    private void SaveOrCreateSelectedModulePlaylist(bool forceOverwrite = false) {
        for (int i = 0; i < this.guiModulePlaylists.Count; i++) {
            if (this.guiModulePlaylists[i].ModulePlaylist.Name == this.SelectedGuiModulePlaylist.ModulePlaylist.Name) {
                this.tempGuiModulePlaylistIndex = i;
                if (forceOverwrite) {
                    this.OnConfirmOverwriteModulePlaylist(this, new MessagePanelResultEventArgs(MessagePanelResult.Ok));
                } else {
                    // The localized text contains a %PlaylistName placeholder, which is replaced
                    // by the existing playlist's name.
                    string text = AgeLocalizer.Instance.LocalizeString("%OverwriteExistingModulePlaylist").Replace("%PlaylistName", this.guiModulePlaylists[i].ModulePlaylist.Name);
                    MessagePanel.Instance.Show(text, string.Empty, MessagePanelButtons.OkCancel, new MessagePanel.EventHandler(this.OnConfirmOverwriteModulePlaylist), MessagePanelType.IMPORTANT, new MessagePanelButton[0]);
                }
                return;
            }
        }
        this.guiModulePlaylists.Add(this.SelectedGuiModulePlaylist);
        base.StartCoroutine(this.SaveModulePlaylistAsync(this.SelectedGuiModulePlaylist.ModulePlaylist));
        this.modified = false;
        base.GuiService.GetGuiPanel<CreateModulePlaylistModalPanel>().HandleCancelRequest();
        this.RefreshContent();
    }

    /// <summary>
    /// The type and folder categories are fixed three-tag lists built once per show. The folder
    /// table is placed 10 units below the type table. The other-tag table is rebuilt in
    /// RefreshContent.
    /// </summary>
    private void SetModuleTagFilters() {
        this.moduleTypeModuleTags.Clear();
        this.moduleTypeModuleTags.Add(RuntimeModuleTags.Standalone.ToString());
        this.moduleTypeModuleTags.Add(RuntimeModuleTags.Conversion.ToString());
        this.moduleTypeModuleTags.Add(RuntimeModuleTags.Extension.ToString());
        this.folderModuleTags.Clear();
        this.folderModuleTags.Add(RuntimeModuleTags.Community.ToString());
        this.folderModuleTags.Add(RuntimeModuleTags.UGC.ToString());
        this.folderModuleTags.Add(RuntimeModuleTags.Workshop.ToString());
        this.RefreshOtherModuleTagFilters();
        this.ModuleTypeFiltersTable.Height = 0f;
        this.ModuleTypeFiltersTable.ReserveChildren(this.moduleTypeModuleTags.Count, this.ModuleTagFilterPrefab, "ModuleTag");
        this.ModuleTypeFiltersTable.RefreshChildrenIList(this.moduleTypeModuleTags, this.setupModuleTagFilterDelegate, true, false);
        this.ModuleTypeFiltersTable.ArrangeChildren();
        this.FolderFiltersTable.Height = 0f;
        this.FolderFiltersTable.ReserveChildren(this.folderModuleTags.Count, this.ModuleTagFilterPrefab, "ModuleTag");
        this.FolderFiltersTable.RefreshChildrenIList(this.folderModuleTags, this.setupModuleTagFilterDelegate, true, false);
        this.FolderFiltersTable.ArrangeChildren();
        this.FolderFiltersTable.Y = this.ModuleTypeFiltersTable.Y + this.ModuleTypeFiltersTable.Height + 10f;
    }

    /// <summary>
    /// Downloading modules get a download-mode line. For the others, IsEnabled is only ever set to
    /// false here; since RefreshContent rebuilds the wrappers first, the starting value comes from
    /// the GuiModule constructor. The wrapper keeps a reference to its line for the publication and
    /// download handlers.
    /// </summary>
    private void SetupAvailableGuiModule(AgeTransform tableItem, GuiModule guiModule, int index) {
        ExtendedModuleLine extendedModuleLine = tableItem.GetComponent<ExtendedModuleLine>();
        if (extendedModuleLine == null) {
            Cyrotor.Diagnostics.LogError("In the MenuModuleSetupScreen, trying to refresh a table item that is not a ModuleLine");
            return;
        }
        // Sets StartNewMesh on items 0, 20, 40 and so on. The same pattern appears in the other
        // setup callbacks.
        if (index % 20 == 0) {
            tableItem.StartNewMesh = true;
        }
        if (guiModule.IsDownloading) {
            extendedModuleLine.SetDownloadingMode(guiModule);
        } else {
            for (int i = 0; i < this.enabledGuiModules.Count; i++) {
                if (this.enabledGuiModules[i].Module.Name == guiModule.Module.Name) {
                    guiModule.IsEnabled = false;
                    break;
                }
                // A published file ID of zero is excluded, so modules that have no ID do not all
                // match one another.
                if (guiModule.Module.PublishedFileId != 0uL && guiModule.Module.PublishedFileId == this.enabledGuiModules[i].Module.PublishedFileId) {
                    guiModule.IsEnabled = false;
                    break;
                }
            }
            // Only one standalone and one conversion can be enabled. For example, once a
            // conversion is enabled, every other conversion line is disabled.
            if ((guiModule.Module.Type == Cyrotor.Unity.Runtime.RuntimeModuleType.Conversion && this.ConversionModuleEnabled != null) || (guiModule.Module.Type == Cyrotor.Unity.Runtime.RuntimeModuleType.Standalone && this.CustomStandaloneModuleEnabled != null)) {
                guiModule.IsEnabled = false;
            }
            using (System.Collections.Generic.List<IRuntimeModulePublicationTask>.Enumerator publicationTaskEnumerator = this.publicationTasks.GetEnumerator()) {
                while (publicationTaskEnumerator.MoveNext()) {
                    IRuntimeModulePublicationTask publicationTask = publicationTaskEnumerator.Current;
                    if (guiModule.Module.Name == publicationTask.RuntimeModule.Name) {
                        guiModule.IsUploading = true;
                    }
                }
            }
            // The line is shown as matching only if the module carries every enabled tag, which
            // makes the filter an AND. With no tags enabled, matchingTagCount and the count are both 0, so
            // every module matches.
            int matchingTagCount = 0;
            for (int j = 0; j < this.enabledModuleTags.Count; j++) {
                if (guiModule.Module.Tags.Contains(this.enabledModuleTags[j])) {
                    matchingTagCount++;
                }
            }
            extendedModuleLine.RefreshContent(guiModule, base.gameObject, index, matchingTagCount == this.enabledModuleTags.Count);
        }
        guiModule.ModuleLine = extendedModuleLine;
    }

    /// <summary>
    /// Enabled lines are always shown as matching the filters.
    /// </summary>
    private void SetupEnabledGuiModule(AgeTransform tableItem, GuiModule guiModule, int index) {
        ModuleLine moduleLine = tableItem.GetComponent<ModuleLine>();
        if (moduleLine == null) {
            Cyrotor.Diagnostics.LogError("In the MenuModuleSetupScreen, trying to refresh a table item that is not a EnabledModuleLine");
            return;
        }
        if (index % 20 == 0) {
            tableItem.StartNewMesh = true;
        }
        moduleLine.RefreshContent(guiModule, base.gameObject, index, true);
    }

    private void SetupGuiModulePlaylist(AgeTransform tableItem, GuiModulePlaylist guiModulePlaylist, int index) {
        ModulePlaylistCard modulePlaylistCard = tableItem.GetComponent<ModulePlaylistCard>();
        if (modulePlaylistCard == null) {
            Cyrotor.Diagnostics.LogError("In the MenuModuleSetupScreen, trying to refresh a table item that is not a ModulePlaylistCard");
            return;
        }
        if (index % 20 == 0) {
            tableItem.StartNewMesh = true;
        }
        modulePlaylistCard.RefreshContent(guiModulePlaylist, base.gameObject);
    }

    /// <summary>
    /// Each filter is created toggled on exactly when its tag is currently in the enabled tags.
    /// </summary>
    private void SetupModuleTag(AgeTransform tableItem, string moduleTag, int index) {
        ModuleTagFilter moduleTagFilter = tableItem.GetComponent<ModuleTagFilter>();
        if (moduleTagFilter == null) {
            Cyrotor.Diagnostics.LogError("In the MenuModWorkshopScreen, trying to refresh a table item that is not a ModuleTagFilter");
            return;
        }
        if (index % 20 == 0) {
            tableItem.StartNewMesh = true;
        }
        moduleTagFilter.SetContent(moduleTag, this.enabledModuleTags.Contains(moduleTag), base.gameObject);
    }

    /// <summary>
    /// Rebuilds the list as the first standalone, then the first conversion, then every extension
    /// in its current order. For example, [ExtA, ConvB, ExtC, StandD, ConvE] becomes [StandD,
    /// ConvB, ExtA, ExtC]. Any further standalones or conversions, and modules of any other type,
    /// are dropped from the list.
    /// </summary>
    private void SortEnabledModules() {
        System.Collections.Generic.List<GuiModule> sortedModules = new System.Collections.Generic.List<GuiModule>();
        for (int i = 0; i < this.enabledGuiModules.Count; i++) {
            if (this.enabledGuiModules[i].Module.Type == Cyrotor.Unity.Runtime.RuntimeModuleType.Standalone) {
                this.CustomStandaloneModuleEnabled = this.enabledGuiModules[i];
                sortedModules.Add(this.CustomStandaloneModuleEnabled);
                break;
            }
        }
        for (int j = 0; j < this.enabledGuiModules.Count; j++) {
            if (this.enabledGuiModules[j].Module.Type == Cyrotor.Unity.Runtime.RuntimeModuleType.Conversion) {
                this.ConversionModuleEnabled = this.enabledGuiModules[j];
                sortedModules.Add(this.ConversionModuleEnabled);
                break;
            }
        }
        for (int k = 0; k < this.enabledGuiModules.Count; k++) {
            if (this.enabledGuiModules[k].Module.Type == Cyrotor.Unity.Runtime.RuntimeModuleType.Extension) {
                sortedModules.Add(this.enabledGuiModules[k]);
            }
        }
        this.enabledGuiModules = sortedModules;
    }

    /// <summary>
    /// When a download reports FileNotFound for an item that is not installed, the handler
    /// subscribes to that item again.
    /// </summary>
    private void SteamUGCService_SteamUGCDownloadItemResult(object sender, Cyrotor.Unity.Steam.SteamUGCDownloadItemResultEventArgs e) {
        Cyrotor.Interop.Steamworks.DownloadItemResult message = e.Message;
        if (message.m_eResult == Cyrotor.Interop.Steamworks.EResult.FileNotFound) {
            IRuntimeModuleSubscriptionService service = Cyrotor.Unity.Framework.Services.GetService<IRuntimeModuleSubscriptionService>();
            if (service != null && !service.IsInstalled(e.Message.m_nPublishedFileId)) {
                service.Subscribe(e.Message.m_nPublishedFileId);
            }
        }
    }

    /// <summary>
    /// Refreshes only for subscriptions that belong to this application.
    /// </summary>
    private void SteamUGCService_SteamUGCRemoteStoragePublishedFileSubscribed(object sender, Cyrotor.Unity.Steam.SteamUGCRemoteStoragePublishedFileSubscribedEventArgs e) {
        if ((int)e.Message.m_nAppID == Application.SteamAppID) {
            this.RefreshContent();
        }
    }

    /// <summary>
    /// Builds the module name from the workshop affix and the published file ID. It removes the
    /// last enabled module with that name, if any, and refreshes. Then it repairs the selected
    /// playlist.
    /// </summary>
    private void SteamUGCService_SteamUGCRemoteStoragePublishedFileUnsubscribed(object sender, Cyrotor.Unity.Steam.SteamUGCRemoteStoragePublishedFileUnsubscribedEventArgs e) {
        if ((int)e.Message.m_nAppID == Application.SteamAppID) {
            string moduleName = RuntimeManager.Folders.Workshop.Affix + e.Message.m_nPublishedFileId.ToString();
            int moduleIndex = -1;
            for (int i = 0; i < this.enabledGuiModules.Count; i++) {
                if (this.enabledGuiModules[i].Name == moduleName) {
                    moduleIndex = i;
                }
            }
            if (moduleIndex >= 0) {
                this.enabledGuiModules.RemoveAt(moduleIndex);
                this.RefreshContent();
            }
            if (this.SelectedGuiModulePlaylist != null) {
                this.SelectedGuiModulePlaylist.ModulePlaylist.RepairPlaylistIfInvalid();
            }
        }
    }

    /// <summary>
    /// On any result other than OK, tells every available line whose module has the event's
    /// published file ID that the update failed.
    /// </summary>
    private void SteamUGCService_SteamUGCItemUpdateSubmited(object sender, Cyrotor.Unity.Steam.SteamUGCSubmitItemUpdateEventArgs e) {
        Cyrotor.Interop.Steamworks.SubmitItemUpdate message = e.Message;
        if (message.m_eResult != Cyrotor.Interop.Steamworks.EResult.OK) {
            for (int i = 0; i < this.availableGuiModules.Count; i++) {
                if (this.availableGuiModules[i].Module.PublishedFileId == e.PublishedFileId) {
                    ExtendedModuleLine extendedModuleLine = this.availableGuiModules[i].ModuleLine as ExtendedModuleLine;
                    extendedModuleLine.OnPublicationFailed(e.Message.m_eResult);
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the enabled list from the playlist's configuration by looking up each module name
    /// in the database and keeping only modules found among the available wrappers. The vanilla
    /// module was removed from the available list, so a vanilla entry adds nothing here;
    /// CurrentModuleConfiguration adds it back. Modified is then cleared.
    /// </summary>
    private void SwitchGuiModulePlaylist(GuiModulePlaylist guiModulePlaylist) {
        this.enabledGuiModules.Clear();
        this.BuildListOfAvailableModules();
        Cyrotor.Unity.Runtime.RuntimeModuleConfiguration[] configuration = guiModulePlaylist.ModulePlaylist.Configuration;
        for (int i = 0; i < configuration.Length; i++) {
            Cyrotor.Unity.Runtime.RuntimeModuleConfiguration config = configuration[i];
            // The lambda captures config, which is declared inside the loop, so each lookup uses
            // its own entry.
            System.Func<Cyrotor.Unity.Runtime.RuntimeModule, bool> predicate = (Cyrotor.Unity.Runtime.RuntimeModule module) => module.Name == config.ModuleName;
            Cyrotor.Unity.Runtime.RuntimeModuleEx runtimeModule = System.Linq.Enumerable.FirstOrDefault<Cyrotor.Unity.Runtime.RuntimeModule>(this.RuntimeModuleDatabase, predicate) as Cyrotor.Unity.Runtime.RuntimeModuleEx;
            GuiModule guiModule;
            if (this.CheckIfModuleIsAvailable(runtimeModule, out guiModule)) {
                this.enabledGuiModules.Add(guiModule);
            }
        }
        this.modified = false;
    }

    /// <summary>
    /// A per-frame state machine that works with the drag panel. With no drag, pressing on a plain
    /// ModuleLine arms a drag. Moving past the threshold while armed reports movement. While
    /// dragging, leaving the enabled list's area cancels and moving inside it updates. Releasing an
    /// armed drag cancels it, while releasing an active drag drops the module at the rank under the
    /// cursor and refreshes.
    /// </summary>
    private System.Collections.IEnumerator UpdateDrag() {
        while (this.updateDrag) {
            if (base.GuiService.GetGuiPanel<ModDragPanel>().DragStatus == QueueDragStatus.NONE) {
                if (UnityEngine.Input.GetMouseButtonDown(0) && AgeManager.Instance.ActiveControl != null) {
                    AgeTransform activeTransform = AgeManager.Instance.ActiveControl.AgeTransform;
                    while (activeTransform != null) {
                        ModuleLine moduleLine = activeTransform.GetComponent<ModuleLine>();
                        // The exact type check excludes ExtendedModuleLine, the line type used in
                        // the available table, so only lines of exactly ModuleLine type can be
                        // dragged.
                        if (moduleLine != null && moduleLine.GetType() != typeof(ExtendedModuleLine)) {
                            this.previousMousePosition = AgeManager.Instance.Cursor;
                            base.GuiService.GetGuiPanel<ModDragPanel>().Arm(moduleLine);
                            break;
                        }
                        activeTransform = activeTransform.GetParent();
                    }
                }
            } else if (UnityEngine.Input.GetMouseButtonUp(0)) {
                if (base.GuiService.GetGuiPanel<ModDragPanel>().DragStatus == QueueDragStatus.ARMED) {
                    base.GuiService.GetGuiPanel<ModDragPanel>().CancelDrag();
                } else {
                    int rank = 0;
                    if (this.enabledGuiModules != null) {
                        // The default drop rank is the last index. For example, three enabled
                        // modules give 2, and an empty list gives -1.
                        rank = this.enabledGuiModules.Count - 1;
                    }
                    if (AgeManager.Instance.ActiveControl != null) {
                        AgeTransform dropTransform = AgeManager.Instance.ActiveControl.AgeTransform;
                        UnityEngine.Rect dropRect = default(UnityEngine.Rect);
                        dropTransform.ComputeGlobalPosition(out dropRect);
                        while (dropTransform != null) {
                            ModuleLine dropModuleLine = dropTransform.GetComponent<ModuleLine>();
                            if (dropModuleLine != null) {
                                rank = dropModuleLine.Rank;
                                break;
                            }
                            dropTransform = dropTransform.GetParent();
                        }
                    }
                    base.GuiService.GetGuiPanel<ModDragPanel>().ValidateDrag(this.EnabledGuiModulesTable, rank, this.enabledGuiModules);
                    this.RefreshContent();
                }
            } else if (base.GuiService.GetGuiPanel<ModDragPanel>().DragStatus == QueueDragStatus.ARMED) {
                if ((this.previousMousePosition - AgeManager.Instance.Cursor).magnitude > MenuModuleSetupScreen.DragThreshold) {
                    base.GuiService.GetGuiPanel<ModDragPanel>().MovedBeyongThreshold();
                    this.previousMousePosition = AgeManager.Instance.Cursor;
                }
            } else {
                if (this.previousMousePosition.x != AgeManager.Instance.Cursor.x || this.previousMousePosition.y != AgeManager.Instance.Cursor.y) {
                    UnityEngine.Rect scrollViewRect = default(UnityEngine.Rect);
                    this.EnabledGuiModulesScrollView.AgeTransform.ComputeGlobalPosition(out scrollViewRect);
                    if (!scrollViewRect.Contains(AgeManager.Instance.Cursor)) {
                        base.GuiService.GetGuiPanel<ModDragPanel>().CancelDrag();
                    } else {
                        base.GuiService.GetGuiPanel<ModDragPanel>().Moving();
                    }
                }
                this.previousMousePosition = AgeManager.Instance.Cursor;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Forwards the task's progress to the line of the first available module with the same name.
    /// Wrappers without a module are skipped.
    /// </summary>
    private void UpdatePublicationTask(IRuntimeModulePublicationTask task) {
        for (int i = 0; i < this.availableGuiModules.Count; i++) {
            if (this.availableGuiModules[i].Module != null && this.availableGuiModules[i].Module.Name == task.RuntimeModule.Name) {
                ExtendedModuleLine extendedModuleLine = this.availableGuiModules[i].ModuleLine as ExtendedModuleLine;
                extendedModuleLine.RefreshPublicationProgress(task);
                break;
            }
        }
    }
}
