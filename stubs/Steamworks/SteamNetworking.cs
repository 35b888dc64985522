// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the peer-to-peer networking
// interface. SteamAPI.SteamNetworking is null here, since no Steam client runs; without Steam no
// packet is sent or received.
namespace Cyrotor.Interop.Steamworks
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Peer-to-peer packets between Steam users.
	/// </summary>
	public class SteamNetworking
	{
		internal SteamNetworking()
		{
		}

		/// <summary>
		/// How a packet is sent.
		/// </summary>
		public enum EP2PSend
		{
			k_EP2PSendUnreliable = 0,
			k_EP2PSendUnreliableNoDelay = 1,
			k_EP2PSendReliable = 2,
			k_EP2PSendReliableWithBuffering = 3,
		}

		public bool CloseP2PSessionWithUser(SteamID steamIDRemote)
		{
			return false;
		}

		/// <summary>
		/// Whether a packet waits to be read, and its size. None arrives without Steam.
		/// </summary>
		public bool IsP2PPacketAvailable(ref uint messageSize)
		{
			messageSize = 0U;
			return false;
		}

		/// <summary>
		/// Reads the waiting packet into the pinned buffer. None arrives without Steam.
		/// </summary>
		public bool ReadP2PPacket(ref GCHandle destination, uint destinationSize, out uint messageSize, out SteamID steamIDRemote)
		{
			messageSize = 0U;
			steamIDRemote = SteamID.Zero;
			return false;
		}

		/// <summary>
		/// Sends a packet to a remote user. Nothing can be sent without Steam.
		/// </summary>
		public bool SendP2PPacket(SteamID steamIDRemote, IntPtr data, uint dataSize, EP2PSend sendType)
		{
			return false;
		}
	}
}
