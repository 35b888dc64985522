/*
 * Carries the result of a Steam lobby-list request to event subscribers: the RequestLobbyList
 * message, plus a flag saying whether the request ended in an I/O failure.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam
{
    public class SteamMatchMakingRequestLobbyListEventArgs : EventArgs
    {
        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1305:FieldNamesMustNotUseHungarianNotation", Justification = "io stands for InputOutput")]
        public SteamMatchMakingRequestLobbyListEventArgs(RequestLobbyList message, bool ioFailure)
        {
            this.Message = message;
            this.IoFailure = ioFailure;
        }

        public bool IoFailure { get; private set; }

        public RequestLobbyList Message { get; private set; }
    }
}
