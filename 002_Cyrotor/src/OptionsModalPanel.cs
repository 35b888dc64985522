/*
 * Runs the options dialog, which has one tab toggle and one tab panel for each settings category,
 * both kept in dictionaries keyed by category name, and tracks the selected tab in
 * CurrentApplicationSettingsCategory. Load builds the toggles and panels, and it must run before
 * Show, which reads both dictionaries and the "Notifications" toggle. Show backs up every panel's
 * settings, shows only the current panel and disables Validate until OnOptionChanged reports an
 * edit. Validate commits each panel, reapplies display settings when Video changed, then asks for
 * a timed confirmation; cancelling that restores the backups and commits again. Cancel restores
 * the backups when something changed and reverts key bindings when the Controls tab is current.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui.Tooltip;
using Cyrotor.Unity.Options;
using Cyrotor.Unity.Video;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OptionsModalPanel : GuiModalPanel
{
    /// <summary>
    /// Parent of the instantiated tab toggles; its Width and HorizontalSpacing decide each toggle's
    /// width in AddCategoryToggleAndPanel.
    /// </summary>
    public AgeTransform TabTogglesTable;

    public AgeTransform TabPanelsContainer;

    public AgeControlButton CancelButton;

    public AgeControlButton ValidateButton;

    public AgeControlButton ResetButton;

    public Transform OptionsTabTogglePrefab;

    public Transform OptionsTabPanelPrefab;

    public Option[] Options { get; private set; }

    /// <summary>
    /// Set in OnValidateCB when any panel's CommitSettings reports a change, and cleared again
    /// before the timed confirmation is shown.
    /// </summary>
    private bool ConfirmationRequired { get; set; }

    /// <summary>
    /// Key into both tabToggles and tabPanels. Load fills it with the first category it adds, and
    /// only when it is empty, so a later Load keeps the tab that was last selected.
    /// OnTabToggleSwitch changes it after that.
    /// </summary>
    private string CurrentApplicationSettingsCategory { get; set; }

    private Dictionary<string, OptionsTabToggle> tabToggles;

    /// <summary>
    /// Cleared on every Show and set by the first OnOptionChanged. It decides whether cancelling
    /// restores the backups and whether a confirmation prompt appears first.
    /// </summary>
    private bool SomeApplicationSettingHasChanged { get; set; }

    private Dictionary<string, OptionsTabPanel> tabPanels;

    /// <summary>
    /// Show calls this before any edit, giving RestoreSettings the snapshot it returns each panel
    /// to.
    /// </summary>
    public void BackupApplicationSettings()
    {
        foreach (KeyValuePair<string, OptionsTabPanel> keyValuePair in this.tabPanels)
        {
            keyValuePair.Value.BackupSettings();
        }
    }

    /// <summary>
    /// Key bindings are reverted only when the Controls tab is current, and panel settings are
    /// restored only if something changed since Show. The panel is hidden before the base request
    /// runs.
    /// </summary>
    public override bool HandleCancelRequest()
    {
        if (this.CurrentApplicationSettingsCategory == "Controls")
        {
            Cyrotor.Unity.Input.IKeyMappingService service = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Input.IKeyMappingService>();
            service.RevertBindings();
        }
        if (this.SomeApplicationSettingHasChanged)
        {
            this.RestoreSettings();
        }
        base.Hide(false);
        return base.HandleCancelRequest();
    }

    public override void Load()
    {
        base.Load();
        // Both dictionaries are rebuilt on each Load, and Unload sets them to null.
        this.tabPanels = new Dictionary<string, OptionsTabPanel>();
        this.tabToggles = new Dictionary<string, OptionsTabToggle>();
        // Each key becomes a category name for a toggle and a panel. Each value is the settings
        // service interface type handed to that panel.
        Dictionary<string, Type> dictionary = new Dictionary<string, Type>();
        dictionary.Add("Audio", typeof(Cyrotor.Unity.Audio.IAudioSettingsService));
        dictionary.Add("Video", typeof(IVideoSettingsService));
        dictionary.Add("AdvancedVideo", typeof(IAdvancedVideoSettingsService));
        dictionary.Add("UI", typeof(IGuiSettingsService));
        dictionary.Add("Controls", typeof(Cyrotor.Unity.Input.IKeyMappingSettingsServices));
        dictionary.Add("Notifications", typeof(IGuiNotificationSettingsService));
        // Counts only the categories that actually get a toggle, and is used to prefix the child
        // names. The width split uses dictionary.Count instead.
        int categoryIndex = 0;
        foreach (KeyValuePair<string, Type> keyValuePair in dictionary)
        {
            string categoryName = keyValuePair.Key;
            Type settingsProviderType = keyValuePair.Value;
            if (settingsProviderType == null)
            {
                Diagnostics.LogWarning("Settings provider type is null for category (name: '{0}').", new object[]
                {
                    categoryName
                });
            }
            else
            {
                if (string.IsNullOrEmpty(this.CurrentApplicationSettingsCategory))
                {
                    this.CurrentApplicationSettingsCategory = categoryName;
                }
                this.AddCategoryToggleAndPanel(categoryIndex, categoryName, settingsProviderType, dictionary.Count);
                categoryIndex++;
            }
        }
    }

    /// <summary>
    /// Toggles are destroyed as children of the table. Each panel is unloaded and then destroyed.
    /// Nulling the dictionaries makes a second Unload a no-op.
    /// </summary>
    public override void Unload()
    {
        base.Unload();
        if (this.tabToggles != null)
        {
            this.TabTogglesTable.DestroyAllChildren();
            this.tabToggles.Clear();
            this.tabToggles = null;
        }
        if (this.tabPanels != null)
        {
            foreach (KeyValuePair<string, OptionsTabPanel> keyValuePair in this.tabPanels)
            {
                keyValuePair.Value.Unload();
                UnityEngine.Object.Destroy(keyValuePair.Value);
            }
            this.tabPanels.Clear();
            this.tabPanels = null;
        }
    }

    /// <summary>
    /// Only the first call after Show has any effect. It marks the session dirty, enables Validate
    /// and switches its tooltip from the "no change" text.
    /// </summary>
    public void OnOptionChanged(Option option)
    {
        if (!this.SomeApplicationSettingHasChanged)
        {
            this.SomeApplicationSettingHasChanged = true;
            this.ValidateButton.AgeTransform.Enable = true;
            if (this.ValidateButton.AgeTransform.AgeTooltip != null)
            {
                this.ValidateButton.AgeTransform.AgeTooltip.Content = "%ValidateDescription";
            }
        }
    }

    /// <summary>
    /// Hides the old panel before the current category changes, because both lookups use that
    /// field. The Reset button is visible only on the Controls tab. EnforceRadio also runs when the
    /// already-active tab is clicked, which turns its toggle back on.
    /// </summary>
    public void OnTabToggleSwitch(OptionsTabToggle tabToggle)
    {
        if (tabToggle.CategoryName != this.CurrentApplicationSettingsCategory)
        {
            this.tabPanels[this.CurrentApplicationSettingsCategory].Hide(false);
            this.CurrentApplicationSettingsCategory = tabToggle.CategoryName;
            this.tabPanels[this.CurrentApplicationSettingsCategory].Show(new object[0]);
            this.ResetButton.AgeTransform.Visible = (tabToggle.CategoryName == "Controls");
        }
        this.EnforceRadio();
    }

    /// <summary>
    /// Shows or refreshes the current category's panel and hides any other panel that is still
    /// visible.
    /// </summary>
    public override void RefreshContent()
    {
        foreach (KeyValuePair<string, OptionsTabPanel> keyValuePair in this.tabPanels)
        {
            if (keyValuePair.Key == this.CurrentApplicationSettingsCategory)
            {
                keyValuePair.Value.ShowOrRefresh(new object[0]);
            }
            else if (keyValuePair.Value.IsVisible)
            {
                keyValuePair.Value.Hide(false);
            }
        }
    }

    public void RestoreSettings()
    {
        foreach (KeyValuePair<string, OptionsTabPanel> keyValuePair in this.tabPanels)
        {
            keyValuePair.Value.RestoreSettings();
        }
    }

    /// <summary>
    /// The parameters are ignored. The backup is taken before RefreshContent, so it holds the state
    /// as it was on opening. The Notifications tab is disabled while the tutorial is active.
    /// </summary>
    public override void Show(params object[] parameters)
    {
        base.Show(new object[0]);
        this.BackupApplicationSettings();
        this.RefreshContent();
        this.SomeApplicationSettingHasChanged = false;
        this.CancelButton.AgeTransform.Enable = true;
        this.ValidateButton.AgeTransform.Enable = false;
        if (this.ValidateButton.AgeTransform.AgeTooltip != null)
        {
            this.ValidateButton.AgeTransform.AgeTooltip.Content = "%ValidateDisabledNoChangeDescription";
        }
        this.tabToggles["Notifications"].Toggle.AgeTransform.Enable = !TutorialManager.IsActivated;
        this.EnforceRadio();
    }

    protected override IEnumerator OnHide(bool instant)
    {
        yield return base.OnHide(instant);
    }

    private void AddCategoryToggleAndPanel(int index, string categoryName, Type typeOfServiceProvider, int numberOfCategories)
    {
        // Splits the table width evenly after removing the gaps between toggles, rounding down.
        // For example, width 600, spacing 10 and 6 categories give floor((600 - 50) / 6) =
        // floor(91.67) = 91.
        float toggleWidth = Mathf.Floor((this.TabTogglesTable.Width - this.TabTogglesTable.HorizontalSpacing * (numberOfCategories - 1)) /
            numberOfCategories);
        // Names are prefixed with the category index, for example "0TabToggle" and "0TabPanel".
        string toggleName = index + "TabToggle";
        AgeTransform toggleTransform = this.TabTogglesTable.InstanciateChild(this.OptionsTabTogglePrefab, toggleName);
        Diagnostics.Assert(toggleTransform != null, "Failed to instanciate the {0} with prefab {1}", new object[]
        {
            toggleName,
            this.OptionsTabTogglePrefab.name
        });
        OptionsTabToggle tabToggle = toggleTransform.GetComponent<OptionsTabToggle>();
        Diagnostics.Assert(tabToggle != null, "The {0} does not contain a OptionsTabToggle component", new object[]
        {
            this.OptionsTabTogglePrefab.name
        });
        tabToggle.Initialize(categoryName, this);
        this.tabToggles.Add(categoryName, tabToggle);
        toggleTransform.Width = toggleWidth;
        string panelName = index + "TabPanel";
        AgeTransform panelTransform = this.TabPanelsContainer.InstanciateChild(this.OptionsTabPanelPrefab, panelName);
        Diagnostics.Assert(panelTransform != null, "Failed to instanciate the {0} with prefab {1}", new object[]
        {
            panelName,
            this.OptionsTabPanelPrefab.name
        });
        OptionsTabPanel tabPanel = panelTransform.GetComponent<OptionsTabPanel>();
        Diagnostics.Assert(tabPanel != null, "The {0} does not contain a OptionsTabPanel component", new object[]
        {
            this.OptionsTabPanelPrefab.name
        });
        // The panel receives its settings service type and this modal, and it is loaded at once,
        // so Load leaves every panel ready to show.
        tabPanel.Initialize(typeOfServiceProvider, this);
        tabPanel.Load();
        this.tabPanels.Add(categoryName, tabPanel);
    }

    /// <summary>
    /// Switches on only the toggle of the current category, so the toggles behave as a radio group.
    /// </summary>
    private void EnforceRadio()
    {
        foreach (KeyValuePair<string, OptionsTabToggle> keyValuePair in this.tabToggles)
        {
            keyValuePair.Value.Toggle.State = (keyValuePair.Key == this.CurrentApplicationSettingsCategory);
        }
    }

    /// <summary>
    /// When something changed, asks for confirmation first, with a Controls-specific message on
    /// that tab. OK leads to HandleCancelRequest through OnCancelConfirmation. With no change, the
    /// dialog cancels directly.
    /// </summary>
    private void OnCancelCB(GameObject obj)
    {
        if (this.SomeApplicationSettingHasChanged)
        {
            if (this.CurrentApplicationSettingsCategory == "Controls")
            {
                MessagePanel.Instance.Show(
                    "%BindingExitWithoutValidationMessage",
                    string.Empty,
                    MessagePanelButtons.OkCancel,
                    new MessagePanel.EventHandler(this.OnCancelConfirmation),
                    MessagePanelType.IMPORTANT,
                    new MessagePanelButton[0]);
            }
            else
            {
                MessagePanel.Instance.Show(
                    "%OptionsExitWithoutValidationMessage",
                    string.Empty,
                    MessagePanelButtons.OkCancel,
                    new MessagePanel.EventHandler(this.OnCancelConfirmation),
                    MessagePanelType.IMPORTANT,
                    new MessagePanelButton[0]);
            }
        }
        else
        {
            this.HandleCancelRequest();
        }
    }

    /// <summary>
    /// Asks for confirmation only on the Controls tab. The content is refreshed at once, and
    /// OnResetConfirmation refreshes it again after the answer.
    /// </summary>
    private void OnResetCB(GameObject obj)
    {
        if (this.CurrentApplicationSettingsCategory == "Controls")
        {
            MessagePanel.Instance.Show(
                "%ControlsResetConfirmation",
                string.Empty,
                MessagePanelButtons.OkCancel,
                new MessagePanel.EventHandler(this.OnResetConfirmation),
                MessagePanelType.IMPORTANT,
                new MessagePanelButton[0]);
        }
        this.RefreshContent();
    }

    /// <summary>
    /// Pending key bindings are applied before the panels commit. A committed change in the Video
    /// panel also reapplies the display settings. If no panel changed anything, the dialog just
    /// hides.
    /// </summary>
    private void OnValidateCB(GameObject obj)
    {
        this.ConfirmationRequired = false;
        if (this.CurrentApplicationSettingsCategory == "Controls")
        {
            Cyrotor.Unity.Input.IKeyMappingService keyMappingService =
                Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Input.IKeyMappingService>();
            keyMappingService.ApplyBindings();
        }
        foreach (KeyValuePair<string, OptionsTabPanel> keyValuePair in this.tabPanels)
        {
            bool hasChanged = keyValuePair.Value.CommitSettings();
            if (hasChanged)
            {
                this.ConfirmationRequired = true;
                if (keyValuePair.Key == "Video")
                {
                    IVideoSettingsService videoSettingsService = Cyrotor.Unity.Framework.Services.GetService<IVideoSettingsService>();
                    videoSettingsService.ChangeDisplaySettings();
                }
            }
        }
        if (this.ConfirmationRequired)
        {
            this.ConfirmationRequired = false;
            string message = AgeLocalizer.Instance.LocalizeString("%YouHaveNSecondsToValidate");
            // Shows a confirmation with a timeout of 10 whose answer goes to
            // OnValidateConfirmation.
            MessagePanel.Instance.ShowWithTimeout(
                message,
                "%Confirmation",
                MessagePanelButtons.OkCancel,
                new MessagePanel.EventHandler(this.OnValidateConfirmation),
                MessagePanelType.INFORMATIVE,
                10,
                new MessagePanelButton[0]);
        }
        else
        {
            base.Hide(false);
        }
    }

    /// <summary>
    /// Cancel restores the backups, commits them again, reapplies the display when Video changed
    /// and refreshes the content, leaving the dialog open. Any other result keeps the settings,
    /// applies bindings on the Controls tab and hides the dialog.
    /// </summary>
    private void OnValidateConfirmation(object sender, MessagePanelResultEventArgs e)
    {
        if (e.Result == MessagePanelResult.Cancel)
        {
            this.RestoreSettings();
            foreach (KeyValuePair<string, OptionsTabPanel> keyValuePair in this.tabPanels)
            {
                bool hasChanged = keyValuePair.Value.CommitSettings();
                if (hasChanged && keyValuePair.Key == "Video")
                {
                    IVideoSettingsService videoSettingsService = Cyrotor.Unity.Framework.Services.GetService<IVideoSettingsService>();
                    videoSettingsService.ChangeDisplaySettings();
                }
            }
            this.RefreshContent();
        }
        else
        {
            if (this.CurrentApplicationSettingsCategory == "Controls")
            {
                Cyrotor.Unity.Input.IKeyMappingService keyMappingService =
                    Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Input.IKeyMappingService>();
                keyMappingService.ApplyBindings();
            }
            base.Hide(false);
        }
    }

    /// <summary>
    /// Only OK cancels. Any other answer leaves the dialog open with the edits still pending.
    /// </summary>
    private void OnCancelConfirmation(object sender, MessagePanelResultEventArgs e)
    {
        if (e.Result == MessagePanelResult.Ok)
        {
            this.HandleCancelRequest();
        }
    }

    /// <summary>
    /// Default bindings are reset only on OK while the Controls tab is current. The content is
    /// refreshed whatever the answer.
    /// </summary>
    private void OnResetConfirmation(object sender, MessagePanelResultEventArgs e)
    {
        if (e.Result == MessagePanelResult.Ok && this.CurrentApplicationSettingsCategory == "Controls")
        {
            Cyrotor.Unity.Input.IKeyMappingService service = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Input.IKeyMappingService>();
            service.ResetDefault();
        }
        this.RefreshContent();
    }
}
