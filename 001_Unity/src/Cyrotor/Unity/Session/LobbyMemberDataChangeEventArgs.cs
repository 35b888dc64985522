/*
 * Event data carrying the SteamID of the lobby member whose data changed; it is read-only after
 * construction.
 */
namespace Cyrotor.Unity.Session
{
    using System;
    using Cyrotor.Interop.Steamworks;

    public class LobbyMemberDataChangeEventArgs : EventArgs
    {
        public LobbyMemberDataChangeEventArgs(SteamID steamIDMember)
        {
            this.SteamIDMember = steamIDMember;
        }

        #region Properties

        public SteamID SteamIDMember
        {
            get;
            private set;
        }

        #endregion
    }
}
