/*
 * Carries the RemoteStoragePublishedFileUnsubscribed message that SteamUGCManager receives from
 * its client callback and forwards to subscribers.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam
{
    public class SteamUGCRemoteStoragePublishedFileUnsubscribedEventArgs : EventArgs
    {
        public SteamUGCRemoteStoragePublishedFileUnsubscribedEventArgs(RemoteStoragePublishedFileUnsubscribed message)
        {
            this.Message = message;
        }

        public RemoteStoragePublishedFileUnsubscribed Message { get; private set; }
    }
}
