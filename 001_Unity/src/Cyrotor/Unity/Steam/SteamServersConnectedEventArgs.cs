/*
 * Carries the SteamServersConnected message to subscribers of the event reporting a connection to
 * Steam servers.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam
{
    public class SteamServersConnectedEventArgs : EventArgs
    {
        public SteamServersConnectedEventArgs(SteamServersConnected message)
        {
            this.Message = message;
        }

        public SteamServersConnected Message { get; private set; }
    }
}
