// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the interface of the logged-on
// user. No Steam client runs and no user is logged on: SteamAPI.SteamUser's id is SteamID.Zero.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// The logged-on Steam user.
	/// </summary>
	public class SteamUser
	{
		internal SteamUser(SteamID steamID)
		{
			this.SteamID = steamID;
		}

		/// <summary>
		/// The user's id.
		/// </summary>
		public SteamID SteamID { get; private set; }
	}
}
