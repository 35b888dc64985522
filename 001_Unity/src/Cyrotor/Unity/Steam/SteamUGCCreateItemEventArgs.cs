/*
 * Carries a CreateItem result to subscribers; SteamUGCManager raises it once a CreateItem call
 * completes.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam
{
    public class SteamUGCCreateItemEventArgs : EventArgs
    {
        public SteamUGCCreateItemEventArgs(CreateItem message)
        {
            this.Message = message;
        }

        public CreateItem Message { get; private set; }
    }
}
