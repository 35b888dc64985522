/*
 * Event data carrying the SteamID of the lobby that was entered, set once in the constructor.
 */
namespace Cyrotor.Unity.Session
{
    using System;
    using Cyrotor.Interop.Steamworks;

    public class LobbyEnterEventArgs : EventArgs
    {
        public LobbyEnterEventArgs(SteamID steamIDLobby)
        {
            this.SteamIDLobby = steamIDLobby;
        }

        #region Properties

        public SteamID SteamIDLobby
        {
            get;
            private set;
        }

        #endregion
    }
}
