/*
 * Carries the SteamShutdown callback message to subscribers of the shutdown-request event.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam
{
    public class SteamShutdownRequestedEventArgs : EventArgs
    {
        public SteamShutdownRequestedEventArgs(SteamShutdown message)
        {
            this.Message = message;
        }

        public SteamShutdown Message { get; private set; }
    }
}
