/*
 * Wraps a Steamworks game lobby join request message as event data that subscribers can read but
 * not replace.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam {
    public class SteamGameLobbyJoinRequestedEventArgs : EventArgs {
        public SteamGameLobbyJoinRequestedEventArgs(GameLobbyJoinRequested message) {
            this.Message = message;
        }

        public GameLobbyJoinRequested Message { get; private set; }
    }
}
