/*
 * Pairs a decoded network Message with the Steam ID of the peer that sent it, for the peer-to-peer
 * message-received events.
 */
using System;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Messaging;

namespace Cyrotor.Unity.Steam
{
    public class SteamNetworkingMessageReceivedEventArgs : EventArgs
    {
        public SteamNetworkingMessageReceivedEventArgs(Message message, SteamID steamIDRemote)
        {
            this.Message = message;
            this.SteamIDRemote = steamIDRemote;
        }

        public Message Message { get; private set; }

        public SteamID SteamIDRemote { get; private set; }
    }
}
