/*
 * Event data for a change of lobby owner: the lobby's SteamID and the SteamID of its new owner,
 * both set once in the constructor.
 */
namespace Cyrotor.Unity.Session
{
    using System;
    using Cyrotor.Interop.Steamworks;

    public class LobbyOwnerChangeEventArgs : EventArgs
    {
        public LobbyOwnerChangeEventArgs(SteamID steamIDLobby, SteamID steamIDLobbyOwner)
        {
            this.SteamIDLobby = steamIDLobby;
            this.SteamIDLobbyOwner = steamIDLobbyOwner;
        }

        #region Properties

        public SteamID SteamIDLobby
        {
            get;
            private set;
        }

        public SteamID SteamIDLobbyOwner
        {
            get;
            private set;
        }

        #endregion
    }
}
