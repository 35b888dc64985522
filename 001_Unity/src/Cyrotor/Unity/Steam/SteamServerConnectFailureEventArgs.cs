/*
 * Carries a SteamServerConnectFailure message to subscribers of the event that reports a failed
 * connection.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam
{
    public class SteamServerConnectFailureEventArgs : EventArgs
    {
        public SteamServerConnectFailureEventArgs(SteamServerConnectFailure message)
        {
            this.Message = message;
        }

        public SteamServerConnectFailure Message { get; private set; }
    }
}
