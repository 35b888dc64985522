using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Session;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	public class GameTests
	{
		[Fact]
		public void OrderPackedInAPostOrderMessageIsUnpackedWithItsFields()
		{
			OrderRemoveHero order = new OrderRemoveHero(3, 77UL);
			// The ticket number set after construction travels with the order.
			order.TicketNumber = 12UL;
			byte[] bytes = new GameClientPostOrderMessage(order).Pack();

			GameClientPostOrderMessage received = new GameClientPostOrderMessage();
			received.Unpack(bytes);

			OrderRemoveHero copy = Assert.IsType<OrderRemoveHero>(received.Order);
			Assert.Equal(3, copy.EmpireIndex);
			Assert.Equal(12UL, copy.TicketNumber);
			Assert.Equal(77UL, (ulong)copy.HeroGUID);
			// The unpacked order gets its type's authentication path.
			Assert.Equal(OrderRemoveHero.AuthenticationPath, copy.Path);
		}

		[Fact]
		public void MessageOfAnotherIdIsRefused()
		{
			byte[] bytes = new GameClientPingMessage(1.5, 0.25).Pack();
			// Unpack checks the message id: a ping's bytes throw.
			Assert.Throws<InvalidDataException>(() => new GameClientPostOrderMessage().Unpack(bytes));
		}

		[Fact]
		public void GameEventNotifiedThroughTheEventServiceReachesItsListener()
		{
			EventManager eventManager = new GameObject("EventManager").AddComponent<EventManager>();
			IEventService eventService = eventManager;
			List<Cyrotor.Unity.Event.Event> received = new List<Cyrotor.Unity.Event.Event>();
			eventService.EventRaise += (sender, e) => received.Add(e.RaisedEvent);

			EventTradeRoutesUpdated raised = new EventTradeRoutesUpdated(null);
			eventService.Notify(raised);

			// Delivered synchronously inside Notify, as the same instance.
			Assert.Same(raised, Assert.Single(received));
			Assert.Equal(EventTradeRoutesUpdated.Name, received[0].EventName);
		}

		[Fact]
		public void EventNotifiedByAListenerWaitsForTheFirstToReachEveryone()
		{
			EventManager eventManager = new GameObject("EventManager").AddComponent<EventManager>();
			List<string> log = new List<string>();
			EventTradeRoutesUpdated second = new EventTradeRoutesUpdated(null);
			eventManager.EventRaise += (sender, e) =>
			{
				log.Add("A:" + e.RaisedEvent.GetHashCode());
				// Only the first event notifies the second, so the chain ends.
				if (e.RaisedEvent != second)
				{
					// A Notify made from a listener waits until the current event has reached
					// every listener.
					eventManager.Notify(second);
				}
			};
			eventManager.EventRaise += (sender, e) => log.Add("B:" + e.RaisedEvent.GetHashCode());
			EventTradeRoutesUpdated first = new EventTradeRoutesUpdated(null);

			eventManager.Notify(first);

			Assert.Equal(new[] { "A:" + first.GetHashCode(), "B:" + first.GetHashCode(), "A:" + second.GetHashCode(), "B:" + second.GetHashCode() }, log);
		}

		[Fact]
		public void MessagesSentByTheClientBoxReachTheServerBoxInOrder()
		{
			using (LocalMessageBox server = new LocalMessageBox(new SteamID(9001UL)))
			using (LocalMessageBox client = new LocalMessageBox(new SteamID(9002UL)))
			{
				Message ping = new GameClientPingMessage(4.0, 0.5);
				Message post = new GameClientPostOrderMessage(new OrderRemoveHero(1, 5UL));
				// The request of a joining client for the game, as its download state sends it.
				Message download = new GameClientDownloadGameMessage();
				client.SendMessage(ref ping, server.SteamID);
				client.SendMessage(ref post, server.SteamID);
				client.SendMessage(ref download, server.SteamID);

				IMessage message = null;
				SteamID sender = null;
				Assert.True(server.TryReceiveMessage(ref message, ref sender));
				GameClientPingMessage receivedPing = Assert.IsType<GameClientPingMessage>(message);
				// The server receives its own instance, not the one sent.
				Assert.NotSame(ping, receivedPing);
				Assert.Equal(4.0, receivedPing.SessionTime);
				// The sender is the client's id.
				Assert.Equal(9002UL, (ulong)sender);
				Assert.True(server.TryReceiveMessage(ref message, ref sender));
				Assert.Equal(5UL, (ulong)((OrderRemoveHero)Assert.IsType<GameClientPostOrderMessage>(message).Order).HeroGUID);
				Assert.True(server.TryReceiveMessage(ref message, ref sender));
				GameClientDownloadGameMessage receivedDownload = Assert.IsType<GameClientDownloadGameMessage>(message);
				// A download request defaults to the initial game state and an empty title.
				Assert.Equal(SaveType.InitialGameState, receivedDownload.RequestedSaveType);
				Assert.Equal(string.Empty, receivedDownload.Title);
				// The three messages came in the order sent; the client received nothing.
				Assert.False(server.TryReceiveMessage(ref message, ref sender));
				Assert.Equal(0, client.ReceivedMessageCount);
			}
		}

		[Fact]
		public void MessageToAnIdNobodyHoldsIsDropped()
		{
			using (LocalMessageBox client = new LocalMessageBox(new SteamID(9003UL)))
			{
				Message ping = new GameClientPingMessage(1.0, 0.0);
				// No box holds 9004 when this is sent: the message is dropped, not kept for a box
				// opened later.
				client.SendMessage(ref ping, new SteamID(9004UL));
				using (LocalMessageBox late = new LocalMessageBox(new SteamID(9004UL)))
				{
					Assert.Equal(0, late.ReceivedMessageCount);
				}
			}
		}

		[Fact]
		public void SessionOpenedAloneKeepsItsLobbyData()
		{
			// The manager is used straight after AddComponent, without ignition.
			ISessionService sessionService = new GameObject("SessionManager").AddComponent<SessionManager>();
			using (Cyrotor.Unity.Session.Session session = sessionService.CreateSession())
			{
				List<SessionChangeAction> actions = new List<SessionChangeAction>();
				List<string> changedKeys = new List<string>();
				session.SessionChange += (sender, e) => actions.Add(e.Action);
				session.LobbyDataChange += (sender, e) => changedKeys.Add(e.Key);

				session.Open(SessionMode.Single, 1);
				session.SetLobbyData("GameDifficulty", "Hard", true);
				session.SetLobbyData("_Ready", true, true);
				// Setting the same value again raises no change.
				session.SetLobbyData("_Ready", true, true);

				Assert.True(session.IsOpened);
				Assert.True(session.IsHosting);
				Assert.Equal(new[] { SessionChangeAction.Opening, SessionChangeAction.Opened }, actions);
				Assert.Equal("Hard", session.GetLobbyData<string>("GameDifficulty", null));
				Assert.True(session.GetLobbyData<bool>("_Ready", false));
				// A bool is stored as its string "True".
				Assert.Equal("True", session.GetLobbyData<string>("_Ready", null));
				// A missing key gives the default.
				Assert.Equal(7, session.GetLobbyData<int>("Missing", 7));
				Assert.Equal(new[] { "_Ready", "GameDifficulty", "_Ready" }, changedKeys); // the game's session resets "_Ready" as it opens
			}
		}

		[Fact]
		public void SessionNeedingSteamFailsToOpenWithoutIt()
		{
			ISessionService sessionService = new GameObject("SessionManager").AddComponent<SessionManager>();
			using (Cyrotor.Unity.Session.Session session = sessionService.CreateSession())
			{
				SessionChangeEventArgs failure = null;
				session.SessionChange += (sender, e) =>
				{
					if (e.Action == SessionChangeAction.OpenFailed)
					{
						failure = e;
					}
				};

				// Without Steam a public session reports OpenFailed through the event rather than
				// throwing.
				session.Open(SessionMode.Public, 4);

				Assert.False(session.IsOpened);
				Assert.NotNull(failure);
				Assert.Contains("Steam is not running", failure.Message);
				// Zero players is out of range and throws.
				Assert.Throws<ArgumentOutOfRangeException>(() => session.Open(SessionMode.Single, 0));
			}
		}
	}
}
