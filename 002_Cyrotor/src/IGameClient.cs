/*
 * A disposable game interface that disconnects with a reason and an error code, both defaulted.
 */
using System;
using System.Security.AccessControl;
using Cyrotor.Unity.Game;
using UnityEngine;


public interface IGameClient : IDisposable, IGameInterface
{
	// Methods
	void Disconnect(GameDisconnectionReason reason = GameDisconnectionReason.Default, int errorCode = 0);
}
