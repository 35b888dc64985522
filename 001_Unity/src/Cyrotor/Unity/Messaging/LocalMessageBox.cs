namespace Cyrotor.Unity.Messaging
{
	using System;
	using System.Collections.Generic;
	using Cyrotor.Interop.Steamworks;

	/// <summary>
	/// A message box for peers of the same process, as when a session is opened alone, without
	/// Steam. Each box is registered under its id; a message sent to an id is packed and unpacked
	/// into a new instance of its class, as it would be over the network, and queued in the box
	/// registered under that id; a message a box sends to its own id (the server's own orders)
	/// crosses no network and is queued as it is. A message sent to an id nobody holds is dropped.
	/// </summary>
	public class LocalMessageBox : MessageBox
	{
		private static readonly Dictionary<ulong, LocalMessageBox> boxes = new Dictionary<ulong, LocalMessageBox>();

		public LocalMessageBox(SteamID steamID) : base(steamID)
		{
			if (steamID == null)
			{
				throw new ArgumentNullException("steamID");
			}

			lock (LocalMessageBox.boxes)
			{
				if (LocalMessageBox.boxes.ContainsKey((ulong)steamID))
				{
					throw new InvalidOperationException(string.Format("A local message box is already open under the id {0}.", (ulong)steamID));
				}

				LocalMessageBox.boxes.Add((ulong)steamID, this);
			}
		}

		protected override void Dispose(bool disposing)
		{
			lock (LocalMessageBox.boxes)
			{
				LocalMessageBox box;
				if (this.SteamID != null && LocalMessageBox.boxes.TryGetValue((ulong)this.SteamID, out box) && box == this)
				{
					LocalMessageBox.boxes.Remove((ulong)this.SteamID);
				}
			}

			base.Dispose(disposing);
		}

		protected override void Send(Message message, SteamID steamIDRemote)
		{
			if (steamIDRemote == null)
			{
				return;
			}

			LocalMessageBox remote;
			lock (LocalMessageBox.boxes)
			{
				if (!LocalMessageBox.boxes.TryGetValue((ulong)steamIDRemote, out remote))
				{
					Diagnostics.LogWarning("No local message box is open under the id {0}; the message {1} is dropped.", (ulong)steamIDRemote, message);
					return;
				}
			}

			if (remote == this)
			{
				remote.OnMessageReceived(message, this.SteamID);
				return;
			}

			byte[] bytes = message.Pack();
			IMessage copy = Activator.CreateInstance(message.GetType(), true) as IMessage;
			copy.Unpack(bytes);
			remote.OnMessageReceived(copy, this.SteamID);
		}
	}
}
