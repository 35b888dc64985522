/*
 * Wraps a Steamworks game overlay activation message as event data that subscribers can read but
 * not replace.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam {
    public class SteamGameOverlayActivatedEventArgs : EventArgs {
        public SteamGameOverlayActivatedEventArgs(GameOverlayActivated message) {
            this.Message = message;
        }

        public GameOverlayActivated Message { get; private set; }
    }
}
