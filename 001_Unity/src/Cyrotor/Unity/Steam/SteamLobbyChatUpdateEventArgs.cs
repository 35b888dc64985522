/*
 * Wraps a Steamworks lobby chat update message as event data that subscribers can read but not
 * replace.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam {
    public class SteamLobbyChatUpdateEventArgs : EventArgs {
        public SteamLobbyChatUpdateEventArgs(LobbyChatUpdate message) {
            this.Message = message;
        }

        public LobbyChatUpdate Message { get; private set; }
    }
}
