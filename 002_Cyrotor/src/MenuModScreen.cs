/*
 * Drives the mod selection menu: it lists the standalone and conversion runtime modules known to
 * the module database, apart from the default standalone, and shows the details of the chosen one.
 * On validation it asks the runtime service to reload with the new module set and opens the
 * loading screen. OnShow rebuilds the module list and works out which mod is running (Current),
 * and RefreshContent redraws the table and button states from that. The screen also subscribes to
 * Steam UGC service events between OnLoad and OnUnload, and uses them to configure and submit a
 * newly created Workshop item and to log query results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Graphics.Themes;
using Cyrotor.Interop.Steamworks;
using static Cyrotor.Interop.Steamworks.SteamUGC;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.Widget.Settings;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Steam;
using UnityEngine;
using Path = System.IO.Path;

public class MenuModScreen : GuiMenuScreen
{
    #region Methods
    
    /// <summary>
    /// Always returns true, so the cancel is treated as handled. If the show animation is still
    /// running, the return to the main menu is deferred to a coroutine that waits for it to end.
    /// </summary>
    public override bool HandleCancelRequest()
    {
        if (base.IsShowing)
        {
            base.StartCoroutine(this.HandleCancelRequestWhenShowingFinished());
            return true;
        }

        base.GuiService.GetGuiPanel<MenuMainScreen>().ShowWhenFinishedHiding(new object[0]);
        return true;
    }
    
    public override void RefreshContent()
    {
        base.RefreshContent();
        Diagnostics.Assert(this.ModsTable != null);
        // The "no mods" label is visible exactly when the filtered list is empty; the default
        // standalone was removed from that list, so it never counts.
        this.NoModsTitle.AgeTransform.Visible = this.availableRuntimeModules.Count == 0;
        // The height is zeroed before the rows are reserved and arranged, so the table is re-laid
        // out from scratch on each refresh.
        this.ModsTable.Height = 0f;
        this.ModsTable.ReserveChildren(this.availableRuntimeModules.Count, this.ModLinePrefab, "Item");
        this.ModsTable.RefreshChildrenIList(this.availableRuntimeModules, new AgeTransform.RefreshTableItem<RuntimeModule>(this.SetupModLine), true, false);
        this.ModsTable.ArrangeChildren();
        this.ModsTableScrollView.OnPositionRecomputed();
        this.OnDisplaySelection();
        // Current is null when only the default game is running, so going back to the default game
        // is only offered while a mod is active.
        this.DefaultGameButton.AgeTransform.Enable = this.Current != null;
        // Validation needs a selection that differs from the running mod. For example, with
        // Current = A, selecting A disables the button and selecting B enables it.
        this.ValidateButton.AgeTransform.Enable = (this.Selection != this.Current && this.Selection != null);
    }
    
    protected override IEnumerator OnHide(bool instant)
    {
        yield return base.OnHide(instant);
        // These references are cleared so the next OnShow fetches the services, database and
        // running modules fresh.
        this.RuntimeService = null;
        this.RuntimeModuleDatabase = null;
        this.Current = null;
        this.DefaultStandalone = null;
        this.Selection = null;
        yield break;
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        this.SetBreadcrumb(base.GuiService.GetGuiPanel<MenuMainScreen>().MenuBreadcrumb.Text);
        this.RuntimeService = Services.GetService<IRuntimeService>();
        this.RuntimeModuleDatabase = Databases.GetDatabase<RuntimeModule>(true);
        this.Selection = null;
        this.DefaultStandalone = null;
        
        if (this.RuntimeService != null)
        {
            // The default standalone is matched by name against the runtime service's vanilla
            // module name; without a runtime service it stays null.
            this.DefaultStandalone = this.RuntimeModuleDatabase.FirstOrDefault((RuntimeModule module) =>
                module.Type == RuntimeModuleType.Standalone && module.Name == this.RuntimeService.VanillaModuleName);
        }
        
        this.availableRuntimeModules = this.RuntimeModuleDatabase.Where(module =>
            (module.Type == RuntimeModuleType.Standalone || module.Type == RuntimeModuleType.Conversion)).ToList();
        // This removes the default game from the list. If no default was found, the null argument
        // removes nothing from a list that holds no nulls.
        this.availableRuntimeModules.Remove(this.DefaultStandalone);
        
        if (this.RuntimeService != null)
        {
            Diagnostics.Assert(this.RuntimeService.Runtime != null);
            // A running conversion takes priority over a running standalone when the current mod
            // is picked. If the runtime holds the default standalone plus conversion C, Current
            // becomes C; if it holds only the default, both searches return null and Current stays
            // null.
            RuntimeModule conversion = this.RuntimeService.Runtime.RuntimeModules.FirstOrDefault(module =>
                module.Type == RuntimeModuleType.Conversion && module != this.DefaultStandalone);
            RuntimeModule standalone = this.RuntimeService.Runtime.RuntimeModules.FirstOrDefault(module =>
                module.Type == RuntimeModuleType.Standalone && module != this.DefaultStandalone);
            this.Selection = conversion;
            if (this.Selection == null)
            {
                this.Selection = standalone;
            }
            
            // Selection starts equal to Current, so the validate button is disabled until the user
            // picks a different line.
            this.Current = this.Selection;
        }
        
        this.RefreshContent();
        yield break;
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        this.SteamUGCService = Services.GetService<ISteamUGCService>();
        // These subscriptions last for the screen's lifetime and are removed in OnUnload, not on
        // hide.
        if (this.SteamUGCService != null)
        {
            this.SteamUGCService.SteamUGCItemCreated += this.SteamUGCService_SteamUGCItemCreated;
            this.SteamUGCService.SteamUGCItemUpdateSubmited += this.SteamUGCService_SteamUGCItemUpdateSubmited;
            this.SteamUGCService.SteamUGCQueryCompleted += this.SteamUGCService_SteamUGCQueryCompleted;
        }
        
        yield break;
    }

    protected override void OnUnload()
    {
        this.availableRuntimeModules = null;
        // The service is looked up again here, so the handlers are detached from the service
        // instance currently registered.
        this.SteamUGCService = Services.GetService<ISteamUGCService>();
        if (this.SteamUGCService != null)
        {
            this.SteamUGCService.SteamUGCItemCreated -= this.SteamUGCService_SteamUGCItemCreated;
            this.SteamUGCService.SteamUGCItemUpdateSubmited -= this.SteamUGCService_SteamUGCItemUpdateSubmited;
            this.SteamUGCService.SteamUGCQueryCompleted -= this.SteamUGCService_SteamUGCQueryCompleted;
            this.SteamUGCService = null;
        }

        this.RuntimeService = null;
        this.RuntimeModuleDatabase = null;
        this.Current = null;
        this.DefaultStandalone = null;
        this.Selection = null;
        base.OnUnload();
    }

    /// <summary>
    /// Opens the homepage stored by OnDisplaySelection in the button's OnActivateData. Only the
    /// plain http scheme is passed to Process.Start; any other scheme is ignored, and a malformed
    /// string or a failed launch is swallowed by the empty catch.
    /// </summary>
    private void OnBrowseWebsiteCB(GameObject obj)
    {
        AgeControlButton button = obj.GetComponent<AgeControlButton>();
        if (button.OnActivateData != null)
        {
            try
            {
                Uri uri = new Uri(button.OnActivateData);
                if (uri.Scheme == Uri.UriSchemeHttp)
                {
                    System.Diagnostics.Process.Start(uri.ToString());
                }
            }
            catch
            {
            }
        }
    }

    private void OnCancelCB(GameObject obj)
    {
        this.HandleCancelRequest();
    }

    /// <summary>
    /// Only the Ok result counts; on Cancel the selection is left unchanged.
    /// </summary>
    private void OnConfirmDefaultGame(object sender, MessagePanelResultEventArgs e)
    {
        if (e.Result == MessagePanelResult.Ok)
        {
            // Selecting the default standalone and reusing the validate path reloads the runtime
            // with that module alone, because its type is Standalone.
            this.Selection = this.DefaultStandalone;
            this.OnValidateCB(this.ValidateButton.gameObject);
        }
    }

    private void OnDefaultGameCB(GameObject obj)
    {
        MessagePanel.Instance.Show("%ConfirmDefaultGame", "%Confirmation", MessagePanelButtons.OkCancel, new MessagePanel.EventHandler(this.OnConfirmDefaultGame), MessagePanelType.IMPORTANT, new MessagePanelButton[0]);
    }

    /// <summary>
    /// The overview area is hidden first and only shown again once every field has been filled from
    /// a non-null selection, so a null selection leaves it hidden.
    /// </summary>
    private void OnDisplaySelection()
    {
        this.ModOverviewArea.Visible = false;
        if (this.Selection != null)
        {
            this.ModTitle.Text = string.Empty;
            if (!string.IsNullOrEmpty(this.Selection.Title))
            {
                this.ModTitle.Text = this.Selection.Title;
            }

            // Types other than these three leave ModType holding the previous selection's text.
            switch (this.Selection.Type)
            {
                case RuntimeModuleType.Standalone:
                    this.ModType.Text = "%ModTypeStandaloneTitle";
                    break;
                case RuntimeModuleType.Conversion:
                    this.ModType.Text = "%ModTypeConversionTitle";
                    break;
                case RuntimeModuleType.Extension:
                    this.ModType.Text = "%ModTypeExtensionTitle";
                    break;
            }

            this.ModAuthor.Text = string.Empty;
            if (this.Selection.Authors != null && this.Selection.Authors.Length > 0)
            {
                // The first non-empty author name is shown; an array with only null or empty
                // entries gives an empty label.
                string author = this.Selection.Authors.FirstOrDefault(item => !string.IsNullOrEmpty(item));
                this.ModAuthor.Text = (author ?? string.Empty);
            }

            this.ModVersion.Text = this.Selection.Version.ToString("V{0}.{1}.{2}");
            this.ModWebsite.Text = string.Empty;
            // The link is cleared first so an invalid or missing homepage cannot leave the
            // previous module's link active.
            this.ModWebsiteButton.OnActivateData = null;
			
            if (!string.IsNullOrEmpty(this.Selection.Homepage))
            {
                Uri uri;
                // Only absolute, well-formed URIs are shown and stored for OnBrowseWebsiteCB;
                // anything else leaves the website field empty.
                if (Uri.TryCreate(this.Selection.Homepage, UriKind.Absolute, out uri) && uri.IsWellFormedOriginalString())
                {
                    this.ModWebsite.Text = uri.ToString();
                    this.ModWebsiteButton.OnActivateData = uri.ToString();
                }
            }

            this.ModReleaseNotes.Text = string.Empty;
            if (!string.IsNullOrEmpty(this.Selection.ReleaseNotes))
            {
                // The height is reset before ForceText so the label does not keep the size used
                // for the previous module's text.
                this.ModReleaseNotes.AgeTransform.Height = 0f;
                this.ModReleaseNotes.ForceText(this.Selection.ReleaseNotes);
            }

            this.ModReleaseNotesScrollView.ResetUp();
            this.ModDescription.Text = string.Empty;
            if (!string.IsNullOrEmpty(this.Selection.Description))
            {
                this.ModDescription.AgeTransform.Height = 0f;
                this.ModDescription.ForceText(this.Selection.Description);
            }

            this.ModDescriptionScrollView.ResetUp();
            this.ModOverviewArea.Visible = true;
        }
    }

    private void OnSelectModLineCB(GameObject obj)
    {
        // Lines whose toggle carries no RuntimeModule are ignored, leaving the selection
        // unchanged.
        RuntimeModule runtimeModule = obj.GetComponent<AgeControlToggle>().OnSwitchDataObject as RuntimeModule;
        if (runtimeModule != null)
        {
            this.Selection = runtimeModule;
            this.RefreshContent();
        }
    }

    private void OnValidateCB(GameObject obj)
    {
        // The screen hides even when nothing changed; the reload below only runs for a non-null
        // selection that differs from Current.
        this.Hide(false);
        if (this.Selection != null && this.Selection != this.Current)
        {
            RuntimeModuleConfiguration[] runtimeModuleConfigurations;
            // A standalone module replaces the whole game, so it is loaded alone. A conversion is
            // loaded on top of the default standalone, which must exist. Choosing conversion C
            // gives the list [default name, C name].
            if (this.Selection.Type == RuntimeModuleType.Standalone)
            {
                runtimeModuleConfigurations = new RuntimeModuleConfiguration[]
                {
                    (RuntimeModuleConfiguration)(string)this.Selection.Name
                };
            }
            else
            {
                Diagnostics.Assert(this.DefaultStandalone != null);
                runtimeModuleConfigurations = new RuntimeModuleConfiguration[]
                {
                    (RuntimeModuleConfiguration)(string)this.DefaultStandalone.Name,
                    (RuntimeModuleConfiguration)(string)this.Selection.Name
                };
            }
            
            // The progress bar is reset and set to 0.9 after the reload request, before the
            // loading screen is shown with a backdrop and with loading tips turned off.
            this.RuntimeService.ReloadRuntime(runtimeModuleConfigurations);
            Diagnostics.Progress.Clear();
            Diagnostics.Progress.SetProgress(0.9f, "%LoadingRuntimeModule");
            object parameters = new LoadingScreen.DontDisplayAnyLoadingTip();
            base.GuiService.Show(typeof(LoadingScreen), new object[]
            {
                "GUI/DynamicBitmaps/Backdrop/Pov_Auriga",
                parameters
            });
        }
    }
 
    /// <summary>
    /// Table callback for each row: it tells the row whether its module is the running one and
    /// whether it is the selected one, so both states are redrawn on every refresh.
    /// </summary>
    private void SetupModLine(AgeTransform tableItem, RuntimeModule runtimeModule, int index)
    {
        ModLine modLine = tableItem.GetComponent<ModLine>();
        modLine.RefreshContent(runtimeModule, base.gameObject, runtimeModule == this.Current, runtimeModule == this.Selection);
    }
 
    private void SteamUGCService_SteamUGCItemCreated(object sender, SteamUGCCreateItemEventArgs e)
    {
        // The id is stored in a static field that all instances share; the update-submitted
        // handler later reads it to subscribe. An id of zero means no item was created, and
        // nothing else happens.
        publishedFileId = e.Message.m_nPublishedFileId;
        if (publishedFileId != 0UL)
        {
            uint appId = (uint)Application.SteamAppID;
            // The update handle collects every Set* call below, and the changes are only sent when
            // it is submitted. Each setter's result is only logged, so a failed setter does not
            // stop the submission.
            ulong updateHandle = this.SteamUGCService.SteamUGC.StartItemUpdate(appId, publishedFileId);

            bool titleSet = this.SteamUGCService.SteamUGC.SetItemTitle(updateHandle, "test.title");
            Diagnostics.Log("steamUGC.SetItemTitle() returned {0}", new object[] { titleSet });

            bool descriptionSet = this.SteamUGCService.SteamUGC.SetItemDescription(updateHandle, "test.description");
            Diagnostics.Log("steamUGC.SetItemDescription() returned {0}", new object[] { descriptionSet });

            bool metadataSet = this.SteamUGCService.SteamUGC.SetItemMetadata(updateHandle, "test.metadata");
            Diagnostics.Log("steamUGC.SetItemMetadata() returned {0}", new object[] { metadataSet });

            bool visibilitySet = this.SteamUGCService.SteamUGC.SetItemVisibility(updateHandle, Cyrotor.Interop.Steamworks.SteamRemoteStorage.ERemoteStoragePublishedFileVisibility.Public);
            Diagnostics.Log("steamUGC.SetItemVisibility() returned {0}", new object[] { visibilitySet });

            bool tagsSet = this.SteamUGCService.SteamUGC.SetItemTags(updateHandle, new string[] { "test", "tag", "ea" });
            Diagnostics.Log("steamUGC.SetItemTags() returned {0}", new object[] { tagsSet });

            var folder = "NewFaction";
            // The content uploaded is the folder Community/NewFaction under the game directory.
            var contentPath = Path.Combine(Cyrotor.Unity.Framework.Application.GameDirectory, "Community/" + folder);
            bool contentSet = this.SteamUGCService.SteamUGC.SetItemContent(updateHandle, contentPath);
            Diagnostics.Log("steamUGC.SetItemContent() returned {0}", new object[] { contentSet });

            string changeNote = "test.changenote";
            ulong callHandle = this.SteamUGCService.SubmitItemUpdate(updateHandle, changeNote);
            // A zero call handle means the submission was not started, so no progress tracking
            // begins.
            if (callHandle != 0UL)
            {
                Diagnostics.Log("SubmitItemUpdate() in progress...");
                // The coroutine is started by name because the update-submitted handler stops it
                // by that name, and StopCoroutine with a string only stops coroutines started this
                // way.
                base.StartCoroutine("TrackSubmitItemUpdateProgress", updateHandle);
            }
        }
    }
    
    /// <summary>
    /// Polls the update progress every 0.25 seconds and logs byte counts when either is non-zero.
    /// It ends on its own when the status becomes Invalid; otherwise it runs until the submitted
    /// handler stops it.
    /// </summary>
    private IEnumerator TrackSubmitItemUpdateProgress(ulong handle)
    {
        while (true)
        {
            ulong bytesProcessed = 1UL;
            ulong bytesTotal = 0UL;
            EItemUpdateStatus itemUpdateProgress = this.SteamUGCService.SteamUGC.GetItemUpdateProgress(handle, ref bytesProcessed, ref bytesTotal);
            if (bytesProcessed != 0UL || bytesTotal != 0UL)
            {
                Diagnostics.Log("SubmitItemUpdate() in progress ({0}), {1}/{2}...", new object[]
                {
                    itemUpdateProgress.ToString(),
                    bytesProcessed,
                    bytesTotal
                });
            }
            else
            {
                Diagnostics.Log("SubmitItemUpdate() in progress ({0})...", new object[]
                {
                    itemUpdateProgress.ToString()
                });
            }

            if (itemUpdateProgress != EItemUpdateStatus.Invalid)
            {
                yield return new WaitForSeconds(0.25f);
            }
            else
            {
                break;
            }
        }

        yield break;
    }
    
    private void SteamUGCService_SteamUGCItemUpdateSubmited(object sender, SteamUGCSubmitItemUpdateEventArgs e)
    {
        // Progress polling ends once the submission result arrives, whatever that result is.
        base.StopCoroutine("TrackSubmitItemUpdateProgress");
        // The item is subscribed to under the id stored by the create handler, unless that id was
        // zero.
        if (publishedFileId != 0UL)
        {
             this.SteamUGCService.SteamUGC.SubscribeItem(publishedFileId);
        }
    }
    
    /// <summary>
    /// On an OK result, each returned item's details are fetched by index and logged as one line,
    /// and a failed fetch logs a warning for that index.
    /// </summary>
    private void SteamUGCService_SteamUGCQueryCompleted(object sender, SteamUGCQueryCompletedEventArgs e)
    {
        SteamUGCQueryCompleted message = e.Message;
        if (message.m_eResult == EResult.OK)
        {
            Diagnostics.Log("Steam UGC Query completed with {0} result(s), out of {1} matching.", new object[]
            {
                e.Message.m_unNumResultsReturned,
                e.Message.m_unTotalMatchingResults
            });

            for (uint i = 0U; i < e.Message.m_unNumResultsReturned; i += 1U)
            {
                SteamUGCDetails details = default(SteamUGCDetails);
                bool success = this.SteamUGCService.SteamUGC.GetQueryUGCResult(e.Message.m_handle, i, ref details);
                if (success)
                {
                    var builder = new StringBuilder();
                    builder.AppendFormat("m_bAcceptedForUse: {0}", details.m_bAcceptedForUse);
                    builder.AppendFormat(", m_bTagsTruncated: {0}", details.m_bTagsTruncated);
                    builder.AppendFormat(", m_eFileType: {0}", details.m_eFileType);
                    builder.AppendFormat(", m_eVisibility: {0}", details.m_eVisibility);
                    builder.AppendFormat(", m_nConsumerAppID: {0}", details.m_nConsumerAppID);
                    builder.AppendFormat(", m_nCreatorAppID: {0}", details.m_nCreatorAppID);
                    builder.AppendFormat(", m_nPublishedFileId: {0}", details.m_nPublishedFileId);
                    builder.AppendFormat(", m_pchFileName: '{0}'", details.m_pchFileName);
                    builder.AppendFormat(", m_rgchDescription: '{0}'", details.m_rgchDescription);
                    builder.AppendFormat(", m_rgchTags: '{0}'", details.m_rgchTags);
                    builder.AppendFormat(", m_rgchTitle: '{0}'", details.m_rgchTitle);
                    builder.AppendFormat(", m_rgchURL: '{0}'", details.m_rgchURL);
                    builder.AppendFormat(", m_rtimeCreated: {0}", details.m_rtimeCreated);
                    builder.AppendFormat(", m_rtimeUpdated: {0}", details.m_rtimeUpdated);
                    builder.AppendFormat(", m_ulSteamIDOwner: {0}", details.m_ulSteamIDOwner);
                    builder.AppendFormat(", m_unNumChildren: {0}", details.m_unNumChildren);
                    Diagnostics.Log("Successfuly got all steam UGC details for query handle {0}, item index {1}: {2}.", new object[]
                    {
                        e.Message.m_handle,
                        i,
                        builder.ToString()
                    });
                }
                else
                {
                    Diagnostics.LogWarning("Failed to get steam UGC details for query handle {0}, item index {1}.", new object[]
                    {
                        e.Message.m_handle,
                        i
                    });
                }
            }
        }

        // The query handle is released whatever the result, including after failures, so the
        // request is freed once its results have been read.
        this.SteamUGCService.SteamUGC.ReleaseQueryUGCRequest(e.Message.m_handle);
    }
    
    private IEnumerator HandleCancelRequestWhenShowingFinished()
    {
        // Waits one frame at a time until the show animation finishes, then repeats the cancel,
        // which now takes the return to main menu path.
        while (base.IsShowing)
        {
            yield return null;
        }

        this.HandleCancelRequest();
        yield break;
    }
    
    #endregion
    
    #region Attributes

    /// <summary>
    /// Prefab instantiated by ReserveChildren for each module row; it must carry a ModLine
    /// component, which SetupModLine reads.
    /// </summary>
    public Transform ModLinePrefab;
    public AgePrimitiveLabel NoModsTitle;
    public AgeTransform ModsTable;
    public AgeControlScrollView ModsTableScrollView;
    public AgeTransform ModOverviewArea;
    public AgePrimitiveLabel ModTitle;
    public AgePrimitiveLabel ModType;
    public AgePrimitiveLabel ModAuthor;
    public AgePrimitiveLabel ModVersion;
    public AgeControlButton ModWebsiteButton;
    public AgePrimitiveLabel ModWebsite;
    public AgePrimitiveLabel ModDescription;
    public AgeControlScrollView ModDescriptionScrollView;
    public AgePrimitiveLabel ModReleaseNotes;
    public AgeControlScrollView ModReleaseNotesScrollView;
    public AgeControlButton DefaultGameButton;
    public AgeControlButton ValidateButton;

    /// <summary>
    /// Static, so it is shared by all instances of this screen and survives unloading. It links the
    /// item-created event to the later submitted event.
    /// </summary>
    private static ulong publishedFileId;

    public override string MenuName
    {
        get
        {
            return "%BreadcrumbModTitle";
        }

        // The setter discards its value, so the breadcrumb name is fixed.
        set
        {
        }
    }
    
    /// <summary>
    /// Module running besides the default game when the screen was shown, or null if only the
    /// default runs.
    /// </summary>
    private RuntimeModule Current
    {
        get;
        set;
    }
    
    /// <summary>
    /// Standalone module whose name matches the runtime service's vanilla module name; it is left
    /// out of the list and used as the base for conversions.
    /// </summary>
    private RuntimeModule DefaultStandalone
    {
        get;
        set;
    }
    
    private IDatabase<RuntimeModule> RuntimeModuleDatabase
    {
        get;
        set;
    }
    
    private IRuntimeService RuntimeService
    {
        get;
        set;
    }
    
    /// <summary>
    /// Module the user has highlighted; it is compared with Current to decide whether validation
    /// reloads anything.
    /// </summary>
    private RuntimeModule Selection
    {
        get;
        set;
    }
    
    private ISteamUGCService SteamUGCService
    {
        get;
        set;
    }
        
    /// <summary>
    /// Standalone and conversion modules from the database, excluding DefaultStandalone; rebuilt on
    /// each OnShow and released on unload.
    /// </summary>
    private List<RuntimeModule> availableRuntimeModules;

    #endregion
}
