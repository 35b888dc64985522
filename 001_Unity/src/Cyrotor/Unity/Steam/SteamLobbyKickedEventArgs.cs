/*
 * Wraps a Steamworks lobby-kicked message as event data that subscribers can read but not replace.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam {
    public class SteamLobbyKickedEventArgs : EventArgs {
        public SteamLobbyKickedEventArgs(LobbyKicked message) {
            this.Message = message;
        }

        public LobbyKicked Message { get; private set; }
    }
}
