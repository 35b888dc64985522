/*
 * Carries a DownloadItemResult message, which SteamUGCManager raises from its persistent client
 * download callback.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam
{
    public class SteamUGCDownloadItemResultEventArgs : EventArgs
    {
        public SteamUGCDownloadItemResultEventArgs(DownloadItemResult message)
        {
            this.Message = message;
        }

        public DownloadItemResult Message { get; private set; }
    }
}
