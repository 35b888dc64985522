/*
 * Wraps a Steamworks lobby-created message as event data that subscribers can read but not
 * replace.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam {
    public class SteamLobbyCreatedEventArgs : EventArgs {
        public SteamLobbyCreatedEventArgs(LobbyCreated message) {
            this.Message = message;
        }

        public LobbyCreated Message { get; private set; }
    }
}
