/*
 * Wraps a Steamworks lobby chat message as event data that subscribers can read but not replace.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam {
    public class SteamLobbyChatMsgEventArgs : EventArgs {
        public SteamLobbyChatMsgEventArgs(LobbyChatMsg message) {
            this.Message = message;
        }

        public LobbyChatMsg Message { get; private set; }
    }
}
