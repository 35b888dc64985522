/*
 * Carries the SteamServersDisconnected message to subscribers of the event reporting a lost
 * connection to Steam servers.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam
{
    public class SteamServersDisconnectedEventArgs : EventArgs
    {
        public SteamServersDisconnectedEventArgs(SteamServersDisconnected message)
        {
            this.Message = message;
        }

        public SteamServersDisconnected Message { get; private set; }
    }
}
