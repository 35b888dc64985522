/*
 * Carries the RemoteStoragePublishedFileSubscribed message that SteamUGCManager receives from its
 * client callback and forwards to subscribers.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam
{
    public class SteamUGCRemoteStoragePublishedFileSubscribedEventArgs : EventArgs
    {
        public SteamUGCRemoteStoragePublishedFileSubscribedEventArgs(RemoteStoragePublishedFileSubscribed message)
        {
            this.Message = message;
        }

        public RemoteStoragePublishedFileSubscribed Message { get; private set; }
    }
}
