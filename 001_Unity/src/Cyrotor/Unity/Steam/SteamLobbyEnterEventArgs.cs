/*
 * Wraps a Steamworks lobby enter message as event data that subscribers can read but not replace.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam {
    public class SteamLobbyEnterEventArgs : EventArgs {
        public SteamLobbyEnterEventArgs(LobbyEnter message) {
            this.Message = message;
        }

        public LobbyEnter Message { get; private set; }
    }
}
