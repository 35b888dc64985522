/*
 * Base contract shared by IGameClient and IGameServer. It exposes a finite state with a change
 * event and posts state changes by Type, gives the Game and user SteamID, sends a Message to the
 * server, and traces an order into a Ticket.
 */
using System;
using System.Security.AccessControl;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Communication;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using UnityEngine;

public interface IGameInterface : IDisposable
{
	// Events
	event EventHandler<Cyrotor.Unity.Framework.FiniteStateChangeEventArgs> StateChange;

	// Properties
	FiniteState CurrentState { get; }
	SteamID SteamIDUser { get; }
	Game Game { get; }

	// Methods
	void PostStateChange(Type type, params object[] parameters);
	/// <summary>
	/// message is passed by ref, so the callee may modify or replace the caller's Message.
	/// </summary>
	void SendMessageToServer(ref Message message);
	void Trace(Cyrotor.Unity.Game.Orders.Order order, out Ticket ticket, EventHandler<TicketRaisedEventArgs> eventHandler = null);
}
