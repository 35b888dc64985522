/*
 * Event data that carries a single GameClientConnectionState value, set in the constructor and
 * fixed afterwards because the setter is private.
 */
using System;
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Networking;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Steam;
using Cyrotor.Utilities.Serialization;

public class GameClientConnectionStateChangeEventArgs : EventArgs
{
	public GameClientConnectionStateChangeEventArgs(GameClientConnectionState gameClientConnectionState)
	{
		this.GameClientConnectionState = gameClientConnectionState;
	}

    public GameClientConnectionState GameClientConnectionState
    {
        get;
        private set;
    }
}
