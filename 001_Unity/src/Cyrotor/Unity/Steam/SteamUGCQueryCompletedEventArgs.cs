/*
 * Carries the SteamUGCQueryCompleted result; SteamUGCManager raises it before releasing the query
 * handle held in the message.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam
{
    public class SteamUGCQueryCompletedEventArgs : EventArgs
    {
        public SteamUGCQueryCompletedEventArgs(SteamUGCQueryCompleted message)
        {
            this.Message = message;
        }

        public SteamUGCQueryCompleted Message { get; private set; }
    }
}
