/*
 * Event data for a lobby chat message: the text and the SteamID of the user who sent it. The ulong
 * constructor wraps the raw ID in a SteamID. The parameterless constructor leaves Message null and
 * SteamIDUser at its default.
 */
namespace Cyrotor.Unity.Session
{
    using System;
    using Cyrotor.Interop.Steamworks;
    using Cyrotor.Unity.Runtime;

    public class LobbyChatMessageEventArgs : EventArgs
    {
        public LobbyChatMessageEventArgs()
        {
        }

        public LobbyChatMessageEventArgs(string message, SteamID steamIDUser)
        {
            this.Message = message;
            this.SteamIDUser = steamIDUser;
        }

        public LobbyChatMessageEventArgs(string message, ulong steamIDUser)
        {
            this.Message = message;
            this.SteamIDUser = new SteamID(steamIDUser);
        }

        #region Properties

        public string Message
        {
            get;
            private set;
        }

        public SteamID SteamIDUser
        {
            get;
            private set;
        }

        #endregion
    }
}
