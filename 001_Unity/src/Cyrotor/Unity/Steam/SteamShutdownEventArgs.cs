/*
 * Signals a Steam shutdown to subscribers and carries no data.
 */
using System;

namespace Cyrotor.Unity.Steam
{
    public class SteamShutdownEventArgs : EventArgs
    {
        public SteamShutdownEventArgs()
        {
        }
    }
}
