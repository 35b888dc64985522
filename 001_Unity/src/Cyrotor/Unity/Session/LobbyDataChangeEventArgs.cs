/*
 * Event data for a lobby data change: a StaticString key and an untyped value. The parameterless
 * constructor leaves both at their defaults.
 */
namespace Cyrotor.Unity.Session
{
    using System;

    public class LobbyDataChangeEventArgs : EventArgs
    {
        public LobbyDataChangeEventArgs()
        {
        }

        public LobbyDataChangeEventArgs(StaticString key, object data)
        {
            this.Key = key;
            this.Data = data;
        }

        #region Properties

        public object Data
        {
            get;
            private set;
        }

        public StaticString Key
        {
            get;
            private set;
        }

        #endregion
    }
}
