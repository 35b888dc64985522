namespace Cyrotor.Unity.Messaging
{
	using System;
	using System.Collections.Generic;
	using Cyrotor.Interop.Steamworks;

	/// <summary>
	/// Sends messages to remote peers, named by their Steam id, and queues the messages received
	/// from them until TryReceiveMessage takes them, oldest first.
	/// </summary>
	public abstract class MessageBox : IDisposable
	{
		private readonly Queue<KeyValuePair<IMessage, SteamID>> receivedMessages = new Queue<KeyValuePair<IMessage, SteamID>>();

		protected MessageBox(SteamID steamID)
		{
			this.SteamID = steamID;
		}

		~MessageBox()
		{
			this.Dispose(false);
		}

		public bool IsDisposed { get; private set; }

		/// <summary>
		/// The id this box receives under.
		/// </summary>
		public SteamID SteamID { get; private set; }

		public int ReceivedMessageCount
		{
			get
			{
				lock (this.receivedMessages)
				{
					return this.receivedMessages.Count;
				}
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Sends the message to each remote; a message sent to no remote goes nowhere.
		/// </summary>
		public void SendMessage(ref Message message, params SteamID[] steamIDRemotes)
		{
			if (this.IsDisposed)
			{
				throw new ObjectDisposedException(this.GetType().Name);
			}

			if (message == null)
			{
				throw new ArgumentNullException("message");
			}

			if (steamIDRemotes == null)
			{
				return;
			}

			for (int index = 0; index < steamIDRemotes.Length; index++)
			{
				this.Send(message, steamIDRemotes[index]);
			}
		}

		public bool TryReceiveMessage(ref IMessage message, ref SteamID steamIDRemote)
		{
			lock (this.receivedMessages)
			{
				if (this.receivedMessages.Count == 0)
				{
					return false;
				}

				KeyValuePair<IMessage, SteamID> received = this.receivedMessages.Dequeue();
				message = received.Key;
				steamIDRemote = received.Value;
				return true;
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				lock (this.receivedMessages)
				{
					this.receivedMessages.Clear();
				}
			}

			this.IsDisposed = true;
		}

		/// <summary>
		/// Queues a message received from a remote.
		/// </summary>
		protected void OnMessageReceived(IMessage message, SteamID steamIDRemote)
		{
			if (message == null || this.IsDisposed)
			{
				return;
			}

			lock (this.receivedMessages)
			{
				this.receivedMessages.Enqueue(new KeyValuePair<IMessage, SteamID>(message, steamIDRemote));
			}
		}

		protected abstract void Send(Message message, SteamID steamIDRemote);
	}
}
