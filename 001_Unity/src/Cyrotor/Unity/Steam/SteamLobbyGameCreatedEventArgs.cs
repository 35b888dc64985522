/*
 * Wraps a Steamworks lobby game-created message as event data that subscribers can read but not
 * replace.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam {
    public class SteamLobbyGameCreatedEventArgs : EventArgs {
        public SteamLobbyGameCreatedEventArgs(LobbyGameCreated message) {
            this.Message = message;
        }

        public LobbyGameCreated Message { get; private set; }
    }
}
