/*
 * Shows the selected camp's panel, which hosts an options sub-panel and a garrison sub-panel built
 * from prefabs during load. Bind takes a Camp as its first parameter. If no game exists yet, it
 * stores the camp and a coroutine repeats the bind once a game is present. While bound, the panel
 * listens to the camp's Refreshed event to redraw visible sub-panels, and to its city's
 * camp-change event to close itself when the camp is gone. Hiding, unloading and unloading the
 * game all end in Unbind, which detaches those handlers and releases the sub-panels.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class MetaPanelCamp : MetaPanel {
    public AgeTransform CampGarrisonFrame;

    public Transform CampGarrisonPanelPrefab;

    public Transform CampOptionsPanelPrefab;

    public AgeTransform CampOptionsFrame;

    /// <summary>
    /// Handle of the deferred-bind coroutine; while it is non-null, further Bind calls made before
    /// the game exists start no second coroutine.
    /// </summary>
    private Cyrotor.Unity.UnityCoroutine binding;

    /// <summary>
    /// Camp waiting for the deferred bind; it is only set when no coroutine is pending, so a later
    /// Bind during the wait keeps the first camp.
    /// </summary>
    private Camp bindingCamp;
    private Camp camp;

    public Camp Camp {
        get { return this.camp; }
        // Moves the Refreshed subscription from the old camp to the new one, so only the current
        // camp triggers refreshes and assigning null just detaches.
        private set {
            if (this.camp != null) {
                this.Camp.Refreshed -= this.Camp_Refreshed;
            }

            this.camp = value;
            if (this.camp != null) {
                this.Camp.Refreshed += this.Camp_Refreshed;
            }
        }
    }

    private CampGarrisonPanel campGarrisonPanel;

    private City city;

    private CampOptionsPanel campOptionsPanel;

    public override void Bind(params object[] parameters) {
        base.Bind(parameters);

        // Releases the previous camp first so its handlers and sub-panel bindings do not stay
        // attached to the old camp.
        if (this.Camp != null) {
            this.Unbind();
        }

        if (parameters.Length == 0) {
            return;
        }

        var camp = parameters[0] as Camp;
        if (camp == null) {
            Diagnostics.LogWarning("Camp selection is null.");
            return;
        }

        // With no game loaded, the camp is parked and BindAsync calls Bind again once base.Game is
        // set.
        if (base.Game == null) {
            if (this.binding == null) {
                this.bindingCamp = camp;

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

        this.Camp = camp;
        this.city = camp.City;
        // The city subscription lets the panel close itself when the camp is removed; Unbind
        // removes it and clears city.
        this.city.OnCityCampChanged += City_OnCityCampChanged;
        this.campOptionsPanel.Bind(this.Camp);
        this.campGarrisonPanel.Bind(this.Camp);
    }

    public override AgeTransform GetTooltipAnchor() {
        return this.GetComponent<AgeTransform>();
    }

    public override AgeTooltipAnchorMode GetTooltipAnchorMode() {
        return AgeTooltipAnchorMode.CurrentMouseOver;
    }

    public override void RefreshContent() {
        base.RefreshContent();

        // Only sub-panels currently shown are refreshed.
        if (this.campOptionsPanel.IsVisible) {
            this.campOptionsPanel.RefreshContent();
        }

        if (this.campGarrisonPanel.IsVisible) {
            this.campGarrisonPanel.RefreshContent();
        }
    }

    public override void Unbind() {
        if (this.Camp != null) {
            this.campOptionsPanel.Unbind();
            this.campGarrisonPanel.Unbind();
            this.Camp = null;
        }

        if (this.city != null) {
            this.city.OnCityCampChanged -= City_OnCityCampChanged;
            this.city = null;
        }

        base.Unbind();
    }

    protected override IEnumerator OnHide(bool instant) {
        if (this.campOptionsPanel.IsVisible) {
            this.campOptionsPanel.Hide(instant);
        }

        if (this.campGarrisonPanel.IsVisible) {
            this.campGarrisonPanel.Hide(instant);
        }

        // Unbinding on hide leaves the panel with no camp or event subscriptions while hidden, so
        // showing it again needs a fresh Bind.
        this.Unbind();

        yield return base.OnHide(instant);
    }

    protected override IEnumerator OnLoad() {
        yield return base.OnLoad();

        this.UseRefreshLoop = true;

        this.campOptionsPanel = GuiPanel.Instanciate<CampOptionsPanel>(this.CampOptionsFrame,
            this.CampOptionsPanelPrefab);
        // Each sub-panel takes its placement from the AgeModifierPosition on the frame it is
        // created under.
        this.campOptionsPanel.PositionModifier = this.CampOptionsFrame.GetComponent<AgeModifierPosition>();
        this.campOptionsPanel.Load();
        this.campOptionsPanel.AuthorizeExpand = true;

        this.campGarrisonPanel = GuiPanel
            .Instanciate<CampGarrisonPanel>(this.CampGarrisonFrame, this.CampGarrisonPanelPrefab);
        this.campGarrisonPanel.PositionModifier = this.CampGarrisonFrame.GetComponent<AgeModifierPosition>();
        this.campGarrisonPanel.Load();
    }

    protected override IEnumerator OnShow(params object[] parameters) {
        yield return base.OnShow(parameters);

        this.GuiService.Show(typeof(CurrentQuestPanel));
        this.GuiService.Show(typeof(CityLabelLayerPanel));
        this.GuiService.Show(typeof(CampLabelLayerPanel));
        this.GuiService.Show(typeof(ArmyLabelLayerPanel));
        this.GuiService.Show(typeof(VillageLabelLayerPanel));
        this.GuiService.Show(typeof(FortressLabelLayerPanel));
        this.GuiService.Show(typeof(PointOfInterestLayerPanel));
        this.GuiService.Show(typeof(DeviceLayerPanel));

        IPlayerControllerRepositoryService service =
            this.Game.Services.GetService<IPlayerControllerRepositoryService>();

        this.campOptionsPanel.Show(parameters);
        this.campGarrisonPanel.Show(parameters);
        this.RefreshContent();

        IAudioEventService audioEventService = Services.GetService<IAudioEventService>();
        Diagnostics.Assert(audioEventService != null);
        audioEventService.Play2DEvent("Gui/Interface/CitySelection");
    }

    protected override void OnUnload() {
        this.Unbind();

        this.campOptionsPanel.Unload();
        this.campGarrisonPanel.Unload();

        GameObject.Destroy(this.campGarrisonPanel);

        base.OnUnload();
    }

    protected override void OnUnloadGame(Cyrotor.Unity.Game.IGame game) {
        if (base.IsVisible) {
            // Hides instantly so OnHide unbinds the camp and city handlers before the game goes
            // away.
            this.Hide(true);
        }

        base.OnUnloadGame(game);
    }

    /// <summary>
    /// Polls once per frame until a game exists. It clears the handle before binding, and because
    /// Game is now set, Bind binds directly instead of deferring again.
    /// </summary>
    private IEnumerator BindAsync() {
        while (base.Game == null) {
            yield return null;
        }

        this.binding = null;
        if (this.bindingCamp != null) {
            this.Bind(this.bindingCamp);
            this.bindingCamp = null;
        }
    }

    private void Camp_Refreshed(object sender) {
        this.RefreshContent();
    }

    private void City_OnCityCampChanged() {
        // city is the bound camp's city; once it reports no camp, Hide(true) closes the panel at
        // once, and OnHide then unbinds.
        if (this.city.Camp == null) {
            // hide the panel if the camp isn't there anymore
            this.Hide(true);
        }
    }
}
