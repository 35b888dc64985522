/*
 * Manages Steam user content through SteamAPI.SteamUGC and republishes Steam's results as events.
 * After ISteamService is bound, it registers persistent client callbacks for downloads, installs
 * and subscription changes, then offers itself as ISteamUGCService. CreateItem, RequestUGCDetails
 * and SubmitItemUpdate each allow one pending call at a time. A non-zero handle field marks a call
 * as pending, and a coroutine registers a call-result callback for that handle and yields each
 * frame until the completion handler zeroes the field. Steam reaches this instance through the
 * static delegates in SteamClientCallbacks, whose handlers wrap each message and raise the
 * matching event.
 */
using System;
using System.Collections;
using Cyrotor.Interop.Steamworks;
using Diagnostics = Cyrotor.Diagnostics;

namespace Cyrotor.Unity.Steam
{
    /// <remarks>
    /// UGC management of steam user created content resources.
    /// </remarks>
    [Diagnostics.TagAttribute("Steam")]
    public class SteamUGCManager : Framework.Manager, Framework.IService, ISteamUGCService
    {
        /// <summary>
        /// Zero means no CreateItem call is pending; otherwise it holds the pending call's handle,
        /// and further CreateItem calls are refused until OnItemCreated clears it. If no completion
        /// arrives, it stays set.
        /// </summary>
        private ulong steamAPICall_CreateItem;
        /// <summary>
        /// Follows the same rule for SubmitItemUpdate, cleared by OnItemUpdateSubmited.
        /// </summary>
        private ulong steamAPICall_SubmitItemUpdate;
        /// <summary>
        /// Follows the same rule for RequestUGCDetails, cleared by OnSteamUGCQueryCompleted.
        /// </summary>
        private ulong steamAPICall_RequestUGCDetails;

        public SteamUGCManager()
        {
        }

        public event EventHandler<SteamUGCDownloadItemResultEventArgs> SteamUGCDownloadItemResult;

        public event EventHandler<SteamUGCCreateItemEventArgs> SteamUGCItemCreated;
        
        public event EventHandler<SteamUGCSubmitItemUpdateEventArgs> SteamUGCItemUpdateSubmited;
        
        public event EventHandler<SteamUGCQueryCompletedEventArgs> SteamUGCQueryCompleted;

        public event EventHandler<SteamUGCRemoteStoragePublishedFileSubscribedEventArgs> SteamUGCRemoteStoragePublishedFileSubscribed;

        public event EventHandler<SteamUGCRemoteStoragePublishedFileUnsubscribedEventArgs> SteamUGCRemoteStoragePublishedFileUnsubscribed;

        /// <summary>
        /// Taken from the last CreateItem result and attached to every later submit-update event,
        /// whichever item that update targeted.
        /// </summary>
        public ulong PublishedFileId { get; private set; }

        public SteamUGC SteamUGC { get; private set; }

        /// <remarks>Keep it alive.</remarks>
        private Callbacks SteamCallbacks { get; set; }

        /// <summary>
        /// Coroutine that binds ISteamService and continues only if LastError is still zero
        /// afterwards. It then caches SteamAPI.SteamUGC. If that is null, no callbacks are
        /// registered and the manager is never added as ISteamUGCService. Otherwise the callbacks
        /// are set up before the service is added, so its consumers can receive download, install
        /// and subscription callbacks from the start.
        /// </summary>
        public override IEnumerator BindServices()
        {
            yield return base.BindServices();

            this.SetLastError(0, "Waiting for service dependencies...");

            // BIND
            yield return this.BindService<ISteamService>();

            if (this.LastError == 0)
            {
                // Process
                this.SteamUGC = SteamAPI.SteamUGC;

                if (this.SteamUGC != null)
                {
                    yield return this.InitializeSteamCallbacks();

                    Framework.Services.AddService<ISteamUGCService>(this);
                }
            }
        }

        /// <summary>
        /// Returns the call handle, or 0 when Steam gave no handle or a CreateItem call is already
        /// pending. A non-zero result also starts CreateItemAsync, and the outcome arrives later
        /// through SteamUGCItemCreated.
        /// </summary>
        public ulong CreateItem(uint consumerApplicationId, SteamRemoteStorage.EWorkshopFileType workshopFileType)
        {
            if (this.steamAPICall_CreateItem == 0)
            {
                // The file type argument is passed on to the call as requested.
                this.steamAPICall_CreateItem = this.SteamUGC.CreateItem(consumerApplicationId, workshopFileType);

                if (this.steamAPICall_CreateItem != 0)
                {
                    this.StartCoroutine(this.CreateItemAsync());
                    return this.steamAPICall_CreateItem;
                }
            }
            else
            {
                Diagnostics.LogWarning("Another call to 'CreateItem' is in progress (with handle: {0}), wait for its completion before attempting another one.", this.steamAPICall_CreateItem);
            }
            return 0;
        }

        /// <summary>
        /// Builds a details query for the given IDs, sends it and returns the call handle. It
        /// returns 0 if the query could not be created, if sending gave no handle, or if a request
        /// is already pending. The query handle is released in
        /// SteamClientCallbacks_SteamUGCQueryCompleted once results arrive.
        /// </summary>
        public ulong RequestUGCDetails(ulong[] publishedFileIDs, uint numberOfPublishedFileIDs)
        {
            if (this.steamAPICall_RequestUGCDetails == 0)
            {
                ulong queryHandle = this.SteamUGC.CreateQueryUGCDetailsRequest(ref publishedFileIDs, numberOfPublishedFileIDs);
                if (queryHandle != 0)
                {
                    this.steamAPICall_RequestUGCDetails = this.SteamUGC.SendQueryUGCRequest(queryHandle);

                    if (this.steamAPICall_RequestUGCDetails != 0)
                    {
                        this.StartCoroutine(this.RequestUGCDetailsAsync());
                        return this.steamAPICall_RequestUGCDetails;
                    }
                }
                else
                {
                    Diagnostics.LogWarning("Steam API call to CreateQueryUGCDetailsRequest() has failed, aborting the request.");
                }
            }
            else
            {
                Diagnostics.LogWarning("Another call to 'RequestUGCDetails' is in progress (with handle: {0}), wait for its completion before attempting another one.", this.steamAPICall_RequestUGCDetails);
            }
            return 0;
        }

        /// <summary>
        /// Passes updateHandle and the change note to Steam and returns the call handle, or 0 under
        /// the same rules as CreateItem. Completion is reported through SteamUGCItemUpdateSubmited.
        /// </summary>
        public ulong SubmitItemUpdate(ulong updateHandle, string changeNote)
        {
            if (this.steamAPICall_SubmitItemUpdate == 0)
            {
                this.steamAPICall_SubmitItemUpdate = this.SteamUGC.SubmitItemUpdate(updateHandle, changeNote);

                if (this.steamAPICall_SubmitItemUpdate != 0)
                {
                    this.StartCoroutine(this.SubmitItemUpdateAsync());
                    return this.steamAPICall_SubmitItemUpdate;
                }
            }
            else
            {
                Diagnostics.LogWarning("Another call to 'SubmitItemUpdate' is in progress (with handle: {0}), wait for its completion before attempting another one.", this.steamAPICall_SubmitItemUpdate);
            }
            return 0;
        }

        /// <summary>
        /// The On methods are virtual, so an override that does not call the base version stops the
        /// matching public event from being raised.
        /// </summary>
        protected virtual void OnDownloadItemResult(SteamUGCDownloadItemResultEventArgs e)
        {
            if (this.SteamUGCDownloadItemResult != null)
            {
                this.SteamUGCDownloadItemResult(this, e);
            }
        }

        /// <summary>
        /// Clears the pending handle before raising the event, so a handler can start another
        /// CreateItem. The waiting coroutine sees the zero on its next frame and leaves its using
        /// block.
        /// </summary>
        protected virtual void OnItemCreated(SteamUGCCreateItemEventArgs e)
        {
            Diagnostics.Log("CreateItem() query has returned with result: {0}, publishedFileId: {1}{2}.", e.Message.m_eResult, e.Message.m_nPublishedFileId, e.Message.m_bUserNeedsToAcceptWorkshopLegalAgreement ? ", and user needs to accept workshop legal agreement" : string.Empty);

            this.PublishedFileId = e.Message.m_nPublishedFileId;
            this.steamAPICall_CreateItem = 0;

            if (this.SteamUGCItemCreated != null)
            {
                this.SteamUGCItemCreated(this, e);
            }
        }

        /// <summary>
        /// Clears the pending request before raising the event. The query handle inside the message
        /// stays usable for subscribers because it is released only after this method returns.
        /// </summary>
        protected virtual void OnSteamUGCQueryCompleted(SteamUGCQueryCompletedEventArgs e)
        {
            Diagnostics.Log("SendQueryUGCRequest() has returned with result: {0}", e.Message.m_eResult);
            this.steamAPICall_RequestUGCDetails = 0;

            if (this.SteamUGCQueryCompleted != null)
            {
                this.SteamUGCQueryCompleted(this, e);
            }
        }

        /// <summary>
        /// Logs and forwards PublishedFileId from the last CreateItem rather than any field of the
        /// submit result.
        /// </summary>
        protected virtual void OnItemUpdateSubmited(SteamUGCSubmitItemUpdateEventArgs e)
        {
            Diagnostics.Log("SubmitItemUpdate() query has returned with result: {0}, (last) publishedFileId: {1}{2}.", e.Message.m_eResult, this.PublishedFileId, e.Message.m_bUserNeedsToAcceptWorkshopLegalAgreement ? ", and user needs to accept workshop legal agreement" : string.Empty);

            this.steamAPICall_SubmitItemUpdate = 0;

            if (this.SteamUGCItemUpdateSubmited != null)
            {
                this.SteamUGCItemUpdateSubmited(this, e);
            }
        }

        protected virtual void OnRemoteStoragePublishedFileSubscribed(SteamUGCRemoteStoragePublishedFileSubscribedEventArgs e)
        {
            if (this.SteamUGCRemoteStoragePublishedFileSubscribed != null)
            {
                this.SteamUGCRemoteStoragePublishedFileSubscribed(this, e);
            }
        }

        protected virtual void OnRemoteStoragePublishedFileUnsubscribed(SteamUGCRemoteStoragePublishedFileUnsubscribedEventArgs e)
        {
            if (this.SteamUGCRemoteStoragePublishedFileUnsubscribed != null)
            {
                this.SteamUGCRemoteStoragePublishedFileUnsubscribed(this, e);
            }
        }

        /// <summary>
        /// Holds a call-result registration for the pending handle, yielding once per frame until
        /// OnItemCreated zeroes the handle; leaving the using block disposes the Callback. Does
        /// nothing if the handle is already zero when it starts.
        /// </summary>
        private IEnumerator CreateItemAsync()
        {
            if (this.steamAPICall_CreateItem != 0)
            {
                Diagnostics.Log("CreateItemAsync(handle: {0}) in progress...", this.steamAPICall_CreateItem);

                using (new Callback(SteamAPI.SteamAPI_RegisterCreateItemDelegate(this.steamAPICall_CreateItem, SteamClientCallbacks.ItemCreated)))
                {
                    while (this.steamAPICall_CreateItem != 0)
                    {
                        yield return null;
                    }
                }
				Diagnostics.Log("CreateItemAsync() has exited.");
            }
        }

        /// <summary>
        /// Follows the same waiting pattern for the details query, ended by
        /// OnSteamUGCQueryCompleted.
        /// </summary>
        private IEnumerator RequestUGCDetailsAsync()
        {
            if (this.steamAPICall_RequestUGCDetails != 0)
            {
                Diagnostics.Log("RequestUGCDetailsAsync(handle: {0}) in progress...", this.steamAPICall_RequestUGCDetails);

                using (new Callback(SteamAPI.SteamAPI_RegisterSteamUGCQueryCompletedDelegate(this.steamAPICall_RequestUGCDetails, SteamClientCallbacks.SteamUGCQueryCompleted)))
                {
                    while (this.steamAPICall_RequestUGCDetails != 0)
                    {
                        yield return null;
                    }
                }
				Diagnostics.Log("RequestUGCDetailsAsync() has exited.");
            }
        }

        /// <summary>
        /// Points the static delegates at this instance's handlers, then binds into SteamCallbacks
        /// the four client callbacks that are not tied to a call handle. The static fields keep the
        /// delegates reachable after the Register calls return, and they mean the last instance to
        /// run this receives every callback. Any failure sets LastError to -1 and is rethrown. The
        /// method completes before its first yield.
        /// </summary>
        private IEnumerator InitializeSteamCallbacks()
        {
            this.SetLastError(0, "Initializing the steam client callbacks...");

            this.SteamCallbacks = new Callbacks();

            // ItemCreated, ItemUpdateSubmited and SteamUGCQueryCompleted are not bound below; the
            // Async coroutines register them per call handle.
            SteamClientCallbacks.ItemCreated = this.SteamClientCallbacks_ItemCreated;
            SteamClientCallbacks.ItemUpdateSubmited = this.SteamClientCallbacks_ItemUpdateSubmited;
            SteamClientCallbacks.SteamUGCQueryCompleted = this.SteamClientCallbacks_SteamUGCQueryCompleted;
            SteamClientCallbacks.ItemDownloaded = this.SteamClientCallbacks_ItemDownloaded;
            SteamClientCallbacks.ItemInstalled = this.SteamClientCallbacks_ItemInstalled;
            SteamClientCallbacks.RemoteStoragePublishedFileSubscribed = this.SteamClientCallbacks_RemoteStoragePublishedFileSubscribed;
            SteamClientCallbacks.RemoteStoragePublishedFileUnsubscribed = this.SteamClientCallbacks_RemoteStoragePublishedFileUnsubscribed;
            
            try
            {
                // asGameServerCallback false registers each of these as a client callback rather
                // than a game-server one.
                this.SteamCallbacks.Bind(SteamAPI.SteamAPI_RegisterDownloadItemResultDelegate(SteamClientCallbacks.ItemDownloaded, asGameServerCallback: false));

                this.SteamCallbacks.Bind(SteamAPI.SteamAPI_RegisterItemInstalledDelegate(SteamClientCallbacks.ItemInstalled, asGameServerCallback: false));

                this.SteamCallbacks.Bind(SteamAPI.SteamAPI_RegisterRemoteStoragePublishedFileSubscribedDelegate(SteamClientCallbacks.RemoteStoragePublishedFileSubscribed, asGameServerCallback: false));

                this.SteamCallbacks.Bind(SteamAPI.SteamAPI_RegisterRemoteStoragePublishedFileUnsubscribedDelegate(SteamClientCallbacks.RemoteStoragePublishedFileUnsubscribed, asGameServerCallback: false));
            }
            catch (DllNotFoundException e)
            {
                // A missing native library gets a message pointing to the console log; any other
                // exception only sets the error code.
                this.SetLastError(-1, "Exception caught! check with the console log for details.");
                throw e;
            }
            catch
            {
                this.SetLastError(-1);
                throw;
            }

            yield break;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("StyleCop.CSharp.NamingRules", "SA1305:FieldNamesMustNotUseHungarianNotation", Justification = "io stands for InputOutput")]
        private void SteamClientCallbacks_ItemCreated(ref CreateItem message, bool ioFailure)
        {
            Diagnostics.Log("SteamClientCallbacks_ItemCreated");
            this.OnItemCreated(new SteamUGCCreateItemEventArgs(message));
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("StyleCop.CSharp.NamingRules", "SA1305:FieldNamesMustNotUseHungarianNotation", Justification = "io stands for InputOutput")]
        private void SteamClientCallbacks_ItemDownloaded(ref DownloadItemResult message)
        {
            Diagnostics.Log("SteamClientCallbacks_ItemDownloaded");
            this.OnDownloadItemResult(new SteamUGCDownloadItemResultEventArgs(message));
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("StyleCop.CSharp.NamingRules", "SA1305:FieldNamesMustNotUseHungarianNotation", Justification = "io stands for InputOutput")]
        private void SteamClientCallbacks_ItemInstalled(ref ItemInstalled message)
        {
            Diagnostics.Log("SteamClientCallbacks_ItemInstalled");
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("StyleCop.CSharp.NamingRules", "SA1305:FieldNamesMustNotUseHungarianNotation", Justification = "io stands for InputOutput")]
        private void SteamClientCallbacks_SteamUGCQueryCompleted(ref SteamUGCQueryCompleted message, bool ioFailure)
        {
            Diagnostics.Log("SteamClientCallbacks_SteamUGCQueryCompleted");
            this.OnSteamUGCQueryCompleted(new SteamUGCQueryCompletedEventArgs(message));
            this.SteamUGC.ReleaseQueryUGCRequest(message.m_handle);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("StyleCop.CSharp.NamingRules", "SA1305:FieldNamesMustNotUseHungarianNotation", Justification = "io stands for InputOutput")]
        private void SteamClientCallbacks_ItemUpdateSubmited(ref SubmitItemUpdate message, bool ioFailure)
        {
            Diagnostics.Log("SteamClientCallbacks_ItemUpdateSubmited");
            this.OnItemUpdateSubmited(new SteamUGCSubmitItemUpdateEventArgs(message, this.PublishedFileId));
        }

        private void SteamClientCallbacks_RemoteStoragePublishedFileSubscribed(ref RemoteStoragePublishedFileSubscribed message)
        {
            Diagnostics.Log("SteamClientCallbacks_RemoteStoragePublishedFileSubscribed");
            this.OnRemoteStoragePublishedFileSubscribed(new SteamUGCRemoteStoragePublishedFileSubscribedEventArgs(message));
        }

        private void SteamClientCallbacks_RemoteStoragePublishedFileUnsubscribed(ref RemoteStoragePublishedFileUnsubscribed message)
        {
            Diagnostics.Log("SteamClientCallbacks_RemoteStoragePublishedFileUnsubscribed");
            this.OnRemoteStoragePublishedFileUnsubscribed(new SteamUGCRemoteStoragePublishedFileUnsubscribedEventArgs(message));
        }

        /// <summary>
        /// Follows the same waiting pattern as CreateItemAsync and ends once OnItemUpdateSubmited
        /// zeroes the handle.
        /// </summary>
        private IEnumerator SubmitItemUpdateAsync()
        {
            if (this.steamAPICall_SubmitItemUpdate != 0)
            {
                Diagnostics.Log("SubmitItemUpdateAsync(handle: {0}) in progress...", this.steamAPICall_SubmitItemUpdate);

                using (new Callback(SteamAPI.SteamAPI_RegisterSubmitItemUpdateDelegate(this.steamAPICall_SubmitItemUpdate, SteamClientCallbacks.ItemUpdateSubmited)))
                {
                    while (this.steamAPICall_SubmitItemUpdate != 0)
                    {
                        yield return null;
                    }
                }
                Diagnostics.Log("SubmitItemUpdateAsync() has exited.");
            }
        }

        /// <summary>
        /// Static holders for the delegates handed to the Steam registration functions, all
        /// assigned in InitializeSteamCallbacks.
        /// </summary>
        private static class SteamClientCallbacks
        {
            public static CreateItemCallback ItemCreated;

            public static ItemInstalledCallback ItemInstalled;

            public static SubmitItemUpdateCallback ItemUpdateSubmited;

            public static DownloadItemResultCallback ItemDownloaded;

            public static SteamUGCQueryCompletedCallback SteamUGCQueryCompleted;

            public static RemoteStoragePublishedFileSubscribedCallback RemoteStoragePublishedFileSubscribed;

            public static RemoteStoragePublishedFileUnsubscribedCallback RemoteStoragePublishedFileUnsubscribed;
        }
    }
}
