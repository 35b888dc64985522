// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the Steam game server. Starting
// one needs Steam, so Init fails here and SteamAPI.SteamGameServer stays null.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// A Steam game server: the host of a multiplayer game, as Steam sees it.
	/// </summary>
	public class SteamGameServer
	{
		internal SteamGameServer()
		{
			this.SteamID = SteamID.Zero;
		}

		/// <summary>
		/// Whether the server advertises itself to the master server list.
		/// </summary>
		public bool HeartbeatsEnabled { get; private set; }

		public string ModDir { get; private set; }

		public string Product { get; private set; }

		/// <summary>
		/// The server's id, given by Steam once it has logged on; Zero until then.
		/// </summary>
		public SteamID SteamID { get; private set; }

		/// <summary>
		/// Starts the game server on those ports. Without Steam it can't be started.
		/// </summary>
		public static bool Init(uint ip, ushort steamPort, ushort gamePort, ushort queryPort, EServerMode serverMode, string version)
		{
			SteamAPI.SteamGameServer = null;
			SteamAPI.SteamGameServerNetworking = null;
			return false;
		}

		/// <summary>
		/// Stops the game server and drops its interfaces.
		/// </summary>
		public static void Shutdown()
		{
			SteamAPI.SteamGameServer = null;
			SteamAPI.SteamGameServerNetworking = null;
		}

		public void EnableHeartbeats(bool active)
		{
			this.HeartbeatsEnabled = active;
		}

		/// <summary>
		/// Logs the server on to Steam anonymously. No connection can be made here, so the id stays
		/// Zero and no SteamServersConnected callback follows.
		/// </summary>
		public void LogOnAnonymous()
		{
			this.SteamID = SteamID.Zero;
		}

		public void SetModDir(string modDir)
		{
			this.ModDir = modDir;
		}

		public void SetProduct(string product)
		{
			this.Product = product;
		}
	}
}
