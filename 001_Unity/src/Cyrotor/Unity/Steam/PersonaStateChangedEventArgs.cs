/*
 * Wraps a Steamworks persona state change message as event data that subscribers can read but not
 * replace.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam {
    public class PersonaStateChangedEventArgs : EventArgs {
        public PersonaStateChangedEventArgs(PersonaStateChange message) {
            this.Message = message;
        }

        public PersonaStateChange Message { get; private set; }
    }
}
