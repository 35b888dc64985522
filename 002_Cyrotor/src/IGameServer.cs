/*
 * Server-side game interface that sends a Message to clients by ref and disconnects with no
 * arguments.
 */
using System;
using Cyrotor.Unity.Communication;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using UnityEngine;


public interface IGameServer : IDisposable, IGameInterface
{
	// Methods
	void SendMessageToClients(ref Message message);

	void Disconnect();
}
