/*
 * Wraps a Steamworks lobby data update message as event data that subscribers can read but not
 * replace.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam {
    public class SteamLobbyDataUpdateEventArgs : EventArgs {
        public SteamLobbyDataUpdateEventArgs(LobbyDataUpdate message) {
            this.Message = message;
        }

        public LobbyDataUpdate Message { get; private set; }
    }
}
