/*
 * Displays a selected city by driving several sub-panels: info, workers, governor and espionage
 * panels assigned in the scene, plus options, queue and garrison panels created from prefabs in
 * OnLoad. Bind takes a City as its first parameter and waits through a coroutine until a game
 * exists. It then records whether the city belongs to an empire other than the active player's,
 * and that flag decides which map layers receive the city and which controls appear. The property
 * setters move event subscriptions so that city, technology and booster changes only set
 * NeedRefresh, while RefreshContent does the redraw. OnShow hides competing map label layers and
 * shows the sub-panels, and OnHide and unloading both end in Unbind.
 */
using System;
using System.Collections;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class MetaPanelCity : MetaPanel {
    public AgeTransform SpyingGroup;

    public AgePrimitiveLabel SpyingCityLabel;

    public Transform CityOptionsPanelPrefab;

    public Transform CityQueuePanelPrefab;

    public Transform CityGarrisonPanelPrefab;

    public AgeTransform CityOptionsFrame;

    public AgeTransform CityQueueFrame;

    public AgeTransform CityGarrisonFrame;

    public CityInfoPanel CityInfoPanel;

    public CityWorkersPanel CityWorkersPanel;

    public CityGovernorPanel CityGovernorPanel;

    public CityEspionagePanel CityEspionagePanel;

    public AgeControlButton PreviousCityButton;

    public AgeControlButton NextCityButton;

    /// <summary>
    /// GUID of the most recently bound city. It is static, so it is shared across instances, and
    /// the City setter updates it but Unbind never resets it.
    /// </summary>
    internal static GameEntityGUID LastSelection = GameEntityGUID.Zero;

    private CityOptionsPanel cityOptionsPanel;

    private CityQueuePanel cityQueuePanel;

    private CityGarrisonPanel cityGarrisonPanel;

    /// <summary>
    /// Handle of the deferred-bind coroutine; while it is non-null, repeated Bind calls made before
    /// the game exists start no second coroutine.
    /// </summary>
    private Cyrotor.Unity.UnityCoroutine binding;

    private City city;

    private DepartmentOfScience departmentOfScience;

    private DepartmentOfPlanificationAndDevelopment departmentOfPlanificationAndDevelopment;

    /// <summary>
    /// City waiting for BindAsync; it is only set when no coroutine is pending, so the first city
    /// requested wins.
    /// </summary>
    private City bindingCity;

    /// <summary>
    /// Set in OnLoadGame and cleared in OnUnloadGame; Bind reads it to find the active player's
    /// empire.
    /// </summary>
    private IPlayerControllerRepositoryService playerControllerRepository;

    /// <summary>
    /// Reset to false on every Bind and set only when the content check passes. While it is false,
    /// the espionage panel is never bound, refreshed, shown or unbound here.
    /// </summary>
    private bool showEspionage;

    public City City {
        get { return this.city; }

        // Moves five subscriptions from the old city to the new one. The four collection-change
        // events share Collection_Refreshed, so any of them just flags a refresh. Assigning null
        // only detaches.
        private set {
            if (this.city != null) {
                this.City.Refreshed -= this.City_Refreshed;
                this.City.DescriptorCollectionChanged -= this.Collection_Refreshed;
                this.City.CityDistrictCollectionChange -= this.Collection_Refreshed;
                this.City.CityImprovementCollectionChange -= this.Collection_Refreshed;
                this.City.StandardUnitCollectionChange -= this.Collection_Refreshed;
            }

            this.city = value;
            if (this.city != null) {
                this.city.Refreshed += this.City_Refreshed;
                this.city.DescriptorCollectionChanged += this.Collection_Refreshed;
                this.city.CityDistrictCollectionChange += this.Collection_Refreshed;
                this.city.CityImprovementCollectionChange += this.Collection_Refreshed;
                this.city.StandardUnitCollectionChange += this.Collection_Refreshed;
                LastSelection = this.city.GUID;
            }
        }
    }

    private DepartmentOfScience DepartmentOfScience {
        get { return this.departmentOfScience; }

        // Keeps the technology-unlocked handler attached only to the current empire's science
        // agency.
        set {
            if (this.departmentOfScience != null) {
                this.departmentOfScience.TechnologyUnlocked -= this.DepartmentOfScience_TechnologyUnlocked;
            }

            this.departmentOfScience = value;
            if (this.departmentOfScience != null) {
                this.departmentOfScience.TechnologyUnlocked += this.DepartmentOfScience_TechnologyUnlocked;
            }
        }
    }

    private DepartmentOfPlanificationAndDevelopment DepartmentOfPlanificationAndDevelopment {
        get { return this.departmentOfPlanificationAndDevelopment; }

        // Keeps both booster handlers attached only to the current empire's planning agency.
        set {
            if (this.departmentOfPlanificationAndDevelopment != null) {
                this.departmentOfPlanificationAndDevelopment.BoosterCollectionChange -=
                    this.DepartmentOfPlanificationAndDevelopment_BoosterCollectionChange;

                this.departmentOfPlanificationAndDevelopment.BoosterActivated -=
                    this.DepartmentOfPlanificationAndDevelopment_BoosterActivated;
            }

            this.departmentOfPlanificationAndDevelopment = value;
            if (this.departmentOfPlanificationAndDevelopment != null) {
                this.departmentOfPlanificationAndDevelopment.BoosterCollectionChange +=
                    this.DepartmentOfPlanificationAndDevelopment_BoosterCollectionChange;

                this.departmentOfPlanificationAndDevelopment.BoosterActivated +=
                    this.DepartmentOfPlanificationAndDevelopment_BoosterActivated;
            }
        }
    }

    /// <summary>
    /// Fetched once in OnLoad; OnShow uses it to decide whether the dry dock layer is shown.
    /// </summary>
    private IDownloadableContentService DownloadableContentService { get; set; }

    /// <summary>
    /// True when the bound city's empire differs from the active player's empire; it is recomputed
    /// on each Bind.
    /// </summary>
    private bool IsOtherEmpire { get; set; }

    public override void Bind(params object[] parameters) {
        base.Bind(parameters);

        // Releases the previous city first so its subscriptions and sub-panel bindings are dropped
        // before the new city is attached.
        if (this.City != null) {
            this.Unbind();
        }

        if (parameters.Length == 0) {
            return;
        }

        var city = parameters[0] as City;
        if (city == null) {
            Diagnostics.LogWarning("City selection is null.");
            return;
        }

        // With no game loaded, the city is parked and BindAsync calls Bind again once base.Game is
        // set.
        if (base.Game == null) {
            if (this.binding == null) {
                this.bindingCity = city;

                this.binding = Cyrotor.Unity.UnityCoroutine.StartCoroutine(this,
                    this.BindAsync(),
                    null);

                // If the coroutine already completed inside StartCoroutine, the handle is cleared
                // so a later deferral can start a new one.
                if (this.binding.IsFinished) {
                    this.binding = null;
                }
            }
            return;
        }

        this.City = city;

        // Relies on playerControllerRepository from OnLoadGame; this point is reached only when
        // base.Game is set.
        this.IsOtherEmpire = this.playerControllerRepository.ActivePlayerController.Empire != this.City.Empire;

        this.DepartmentOfScience = this.City.Empire.GetAgency<DepartmentOfScience>();

        this.DepartmentOfPlanificationAndDevelopment =
            this.City.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();

        base.GuiService.GetGuiPanel<RegionPanel>().Bind(this.City);
        // For the player's own city, the constructible and dry-dock layers show this city. For a
        // foreign city, they are given null so they show none.
        if (!this.IsOtherEmpire) {
            base.GuiService.GetGuiPanel<GeoConstructibleLabelLayerPanel>().SetContent(this.City);

            base.GuiService.GetGuiPanel<DryDockLabelLayerPanel>().SetContent(this.City);
        } else {
            base.GuiService.GetGuiPanel<GeoConstructibleLabelLayerPanel>().SetContent(null);
            base.GuiService.GetGuiPanel<DryDockLabelLayerPanel>().SetContent(null);
        }

        this.CityInfoPanel.Bind(this.City);
        this.cityOptionsPanel.Bind(this.City);
        this.cityQueuePanel.Bind(this.City);
        this.CityGovernorPanel.Bind(this.City);
        this.cityGarrisonPanel.Bind(this.City);
        this.showEspionage = false;

        // Example: with no content service, or when DownloadableContent11 is not shared,
        // showEspionage stays false and the espionage panel is skipped.
        IDownloadableContentService downloadableContentService =
            Cyrotor.Unity.Framework.Services.GetService<IDownloadableContentService>();
        if (downloadableContentService != null &&
            downloadableContentService.IsShared(DownloadableContent11.ReadOnlyName)) {
            this.showEspionage = true;
        }

        if (this.showEspionage) {
            this.CityEspionagePanel.Bind(this.City);
        }
    }

    public override AgeTransform GetTooltipAnchor() {
        return this.cityOptionsPanel.GetComponent<AgeTransform>();
    }

    public override AgeTooltipAnchorMode GetTooltipAnchorMode() {
        return AgeTooltipAnchorMode.RightCenter;
    }

    public override bool HandleCancelRequest() {
        // Cancel requests are passed to the info panel, and its answer is returned unchanged.
        bool result = this.CityInfoPanel.HandleCancelRequest();
        return result;
    }

    public void OnUnitRetrofited() {
        // Only flags the panel for refresh instead of redrawing right away.
        this.NeedRefresh = true;
    }

    public override void RefreshContent() {
        // Does nothing while no city is bound, so a flagged refresh after Unbind is harmless.
        if (this.City != null) {
            base.RefreshContent();
            base.GuiService.GetGuiPanel<RegionPanel>().RefreshContent();
            if (!this.IsOtherEmpire) {
                base.GuiService.GetGuiPanel<GeoConstructibleLabelLayerPanel>().RefreshContent();
                base.GuiService.GetGuiPanel<DryDockLabelLayerPanel>().RefreshContent();
            }

            this.CityInfoPanel.RefreshContent();
            this.cityOptionsPanel.RefreshContent();
            this.cityQueuePanel.RefreshContent();
            // Any drag in progress on the queue drag panel is cancelled right after the queue
            // panel is redrawn.
            base.GuiService.GetGuiPanel<QueueDragPanel>().CancelDrag();
            this.CityGovernorPanel.RefreshContent();
            this.cityGarrisonPanel.RefreshContent();
            if (this.showEspionage) {
                this.CityEspionagePanel.RefreshContent();
            }

            // For a foreign city, the spying header is shown and previous/next navigation is
            // hidden; for the player's own city, the reverse applies.
            this.SpyingGroup.Visible = this.IsOtherEmpire;
            this.PreviousCityButton.AgeTransform.Visible = !this.IsOtherEmpire;
            this.NextCityButton.AgeTransform.Visible = !this.IsOtherEmpire;
            if (this.IsOtherEmpire) {
                // Fills the localized format with the city's name colorized by its owning empire.
                this.SpyingCityLabel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%EspionageInspectCityFormat"),
                    GuiEmpire.Colorize(this.City.Empire, this.City.LocalizedName));
            }
        }
    }

    /// <summary>
    /// Sub-panels are released in the reverse of the order Bind attached them, and the map layers
    /// are emptied. Setting DepartmentOfScience and City to null then detaches their handlers
    /// through the property setters.
    /// </summary>
    public override void Unbind() {
        if (this.City != null) {
            if (this.showEspionage) {
                this.CityEspionagePanel.Unbind();
            }

            this.cityGarrisonPanel.Unbind();
            this.CityGovernorPanel.Unbind();
            this.cityQueuePanel.Unbind();
            this.cityOptionsPanel.Unbind();
            this.CityInfoPanel.Unbind();
            base.GuiService.GetGuiPanel<GeoConstructibleLabelLayerPanel>().SetContent(null);
            base.GuiService.GetGuiPanel<DryDockLabelLayerPanel>().SetContent(null);
            base.GuiService.GetGuiPanel<RegionPanel>().Unbind();
        }

        this.DepartmentOfScience = null;
        this.City = null;
        base.Unbind();
    }

    protected override IEnumerator OnShow(params object[] parameters) {
        yield return base.OnShow(parameters);

        // The quest panel and the city, army, point-of-interest and device layers are always
        // hidden. The village, fortress and camp layers are hidden only for the player's own city.
        this.GuiService.Hide(typeof(CurrentQuestPanel));
        this.GuiService.Hide(typeof(CityLabelLayerPanel));
        if (!this.IsOtherEmpire) {
            this.GuiService.Hide(typeof(VillageLabelLayerPanel));
            this.GuiService.Hide(typeof(FortressLabelLayerPanel));
            this.GuiService.Hide(typeof(CampLabelLayerPanel));
        }

        this.GuiService.Hide(typeof(ArmyLabelLayerPanel));
        this.GuiService.Hide(typeof(PointOfInterestLayerPanel));
        this.GuiService.Hide(typeof(DeviceLayerPanel));

        this.GuiService.GetGuiPanel<RegionPanel>().Show(parameters);
        this.GuiService.GetGuiPanel<GeoConstructibleLabelLayerPanel>().Show(parameters);
        // The dry dock layer is shown only when DownloadableContent16 is shared.
        if (this.DownloadableContentService != null && this.DownloadableContentService.IsShared(DownloadableContent16.ReadOnlyName)) {
            this.GuiService.GetGuiPanel<DryDockLabelLayerPanel>().Show(parameters);
        }

        this.CityInfoPanel.Show(parameters);
        this.cityOptionsPanel.Show(parameters);
        this.cityQueuePanel.Show(parameters);
        this.CityGovernorPanel.Show(parameters);
        this.cityGarrisonPanel.Show(parameters);
        if (this.showEspionage) {
            this.CityEspionagePanel.Show(parameters);
        }

        // Content is drawn by flagging a refresh rather than by calling RefreshContent directly.
        this.NeedRefresh = true;
    }

    protected override IEnumerator OnHide(bool instant) {
        // The refresh flag is cleared first so no pending refresh targets the panel while it is
        // closing.
        this.NeedRefresh = false;
        this.CityEspionagePanel.Hide(instant);
        this.cityGarrisonPanel.Hide(instant);
        this.CityGovernorPanel.Hide(instant);
        this.cityOptionsPanel.Hide(instant);
        this.cityQueuePanel.Hide(instant);
        this.CityInfoPanel.Hide(instant);
        this.CityWorkersPanel.Hide(instant);
        base.GuiService.GetGuiPanel<GeoConstructibleLabelLayerPanel>().Hide(instant);

        base.GuiService.GetGuiPanel<DryDockLabelLayerPanel>().Hide(instant);

        base.GuiService.GetGuiPanel<RegionPanel>().Hide(instant);
        // Unbinding on hide leaves no city or agency subscriptions behind while hidden.
        this.Unbind();
        yield return base.OnHide(instant);
    }

    protected override IEnumerator OnLoad() {
        yield return base.OnLoad();
        this.UseRefreshLoop = true;

        // The scene-assigned panels are only loaded here, while the options, queue and garrison
        // panels are instantiated under their frames and placed by each frame's
        // AgeModifierPosition.
        this.CityInfoPanel.Load();
        this.CityGovernorPanel.Load();
        this.CityEspionagePanel.Load();

        this.cityOptionsPanel =
            GuiPanel.Instanciate<CityOptionsPanel>(this.CityOptionsFrame, this.CityOptionsPanelPrefab);
        this.cityOptionsPanel.PositionModifier = this.CityOptionsFrame.GetComponent<AgeModifierPosition>();
        this.cityOptionsPanel.Load();
        this.cityOptionsPanel.AuthorizeExpand = true;

        this.cityQueuePanel = GuiPanel.Instanciate<CityQueuePanel>(this.CityQueueFrame, this.CityQueuePanelPrefab);
        this.cityQueuePanel.PositionModifier = this.CityQueueFrame.GetComponent<AgeModifierPosition>();
        this.cityQueuePanel.Load();

        this.cityGarrisonPanel =
            GuiPanel.Instanciate<CityGarrisonPanel>(this.CityGarrisonFrame, this.CityGarrisonPanelPrefab);
        this.cityGarrisonPanel.PositionModifier = this.CityGarrisonFrame.GetComponent<AgeModifierPosition>();
        this.cityGarrisonPanel.Load();

        // The content service is cached here for OnShow; Bind looks the service up again on its
        // own.
        this.DownloadableContentService = Cyrotor.Unity.Framework.Services.GetService<IDownloadableContentService>();
    }

    protected override IEnumerator OnLoadGame() {
        yield return base.OnLoadGame();

        // Bind reads this repository to compare the city's empire with the active player's empire.
        this.playerControllerRepository = this.Game.Services.GetService<IPlayerControllerRepositoryService>();
    }

    protected override void OnUnload() {
        this.Unbind();

        this.cityOptionsPanel.Unload();
        this.cityQueuePanel.Unload();
        this.cityGarrisonPanel.Unload();
        this.CityInfoPanel.Unload();
        this.CityGovernorPanel.Unload();
        this.CityEspionagePanel.Unload();

        GameObject.Destroy(this.cityOptionsPanel);
        GameObject.Destroy(this.cityQueuePanel);
        GameObject.Destroy(this.cityGarrisonPanel);

        base.OnUnload();
    }

    protected override void OnUnloadGame(Cyrotor.Unity.Game.IGame game) {
        // The repository is dropped before hiding; OnHide only unbinds and does not need it.
        this.playerControllerRepository = null;

        if (base.IsVisible) {
            this.Hide(true);
        }

        base.OnUnloadGame(game);
    }

    private IEnumerator BindAsync() {
        // Polls once per frame until a game exists. It clears the handle before binding, and
        // because Game is now set, Bind binds directly.
        while (base.Game == null) {
            yield return null;
        }

        this.binding = null;
        if (this.bindingCity != null) {
            this.Bind(this.bindingCity);
            this.bindingCity = null;
        }
    }

    /// <summary>
    /// Always flags a refresh. When the sender is the bound city and the empire banner is visible,
    /// it also refreshes the empire and the banner right away instead of waiting for the refresh.
    /// </summary>
    private void City_Refreshed(object sender) {
        this.NeedRefresh = true;
        if (this.City == sender) {
            EmpireBannerPanel guiPanel = base.GuiService.GetGuiPanel<EmpireBannerPanel>();
            if (guiPanel != null && guiPanel.IsVisible) {
                this.City.Empire.Refresh(true);
                guiPanel.RefreshContent();
            }
        }
    }

    /// <summary>
    /// Booster activations in the city's empire only flag a refresh.
    /// </summary>
    private void DepartmentOfPlanificationAndDevelopment_BoosterActivated(object sender, EventArgs e) {
        this.NeedRefresh = true;
    }

    private void DepartmentOfPlanificationAndDevelopment_BoosterCollectionChange(
        object sender,
        BoosterCollectionChangeEventArgs e) {
        this.NeedRefresh = true;
    }

    /// <summary>
    /// A newly unlocked technology may change what the city can build, so it flags a refresh.
    /// </summary>
    private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElementEventArgs e) {
        this.NeedRefresh = true;
    }

    /// <summary>
    /// Shared by the descriptor, district, improvement and unit collection events of the bound
    /// city.
    /// </summary>
    private void Collection_Refreshed(object sender, CollectionChangeEventArgs args) {
        this.NeedRefresh = true;
    }
}
