/*
 * Wraps a Steamworks rich-presence join request message as event data that subscribers can read
 * but not replace.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam {
    public class SteamGameRichPresenceJoinRequestedEventArgs : EventArgs {
        public SteamGameRichPresenceJoinRequestedEventArgs(GameRichPresenceJoinRequested message) {
            this.Message = message;
        }

        public GameRichPresenceJoinRequested Message { get; private set; }
    }
}
