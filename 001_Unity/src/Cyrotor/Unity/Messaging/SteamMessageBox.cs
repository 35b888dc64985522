/*
 * Connects a message box to Steam's peer-to-peer networking. The constructor picks the game
 * server's or the user's networking interface by isServer, wraps it in a proxy that sends each
 * message, and subscribes to the matching received event of the networking service. The base box
 * then queues each received message. Dispose unsubscribes and drops the proxy.
 */
namespace Cyrotor.Unity.Messaging
{
	using System;
	using Cyrotor.Interop.Steamworks;
	using Cyrotor.Unity.Framework;
	using Cyrotor.Unity.Steam;

	/// <summary>
	/// A message box over Steam's peer-to-peer networking: the client side sends with the user's
	/// interface and receives ISteamNetworkingService.MessageReceived, the server side sends with
	/// the game server's interface and receives GameServerMessageReceived.
	/// </summary>
	public class SteamMessageBox : MessageBox
	{
		private ISteamNetworkingService steamNetworkingService;

		private SteamNetworkingProxy proxy;

		public SteamMessageBox(SteamID steamID, bool isServer) : base(steamID)
		{
			this.IsServer = isServer;
			this.steamNetworkingService = Services.GetService<ISteamNetworkingService>();
			if (this.steamNetworkingService == null)
			{
				throw new InvalidOperationException("The steam networking service is missing.");
			}

			// Both lookups must succeed before any event is subscribed, so a constructor that
			// throws leaves no handler attached.
			SteamNetworking steamNetworking = isServer ? SteamAPI.SteamGameServerNetworking : SteamAPI.SteamNetworking;
			if (steamNetworking == null)
			{
				throw new InvalidOperationException("Steam networking is not available: Steam is not running.");
			}

			this.proxy = new SteamNetworkingProxy(steamNetworking, isServer);
			if (isServer)
			{
				this.steamNetworkingService.GameServerMessageReceived += this.SteamNetworkingService_MessageReceived;
			}
			else
			{
				this.steamNetworkingService.MessageReceived += this.SteamNetworkingService_MessageReceived;
			}
		}

		public bool IsServer { get; private set; }

		public void CloseSessionWithUser(SteamID steamIDRemote)
		{
			// After Dispose the proxy is null, so closing a session then does nothing.
			if (this.proxy != null)
			{
				this.proxy.CloseP2PSessionWithUser(steamIDRemote);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.steamNetworkingService != null)
			{
				// Both events are unsubscribed, so this needs no record of which side subscribed.
				this.steamNetworkingService.GameServerMessageReceived -= this.SteamNetworkingService_MessageReceived;
				this.steamNetworkingService.MessageReceived -= this.SteamNetworkingService_MessageReceived;
				this.steamNetworkingService = null;
			}

			this.proxy = null;
			base.Dispose(disposing);
		}

		protected override void Send(Message message, SteamID steamIDRemote)
		{
			// Reached through SendMessage, which throws once the box is disposed, so the proxy is
			// not yet cleared here.
			this.proxy.SendP2PMessage(steamIDRemote, message);
		}

		private void SteamNetworkingService_MessageReceived(object sender, SteamNetworkingMessageReceivedEventArgs e)
		{
			this.OnMessageReceived(e.Message, e.SteamIDRemote);
		}
	}
}
