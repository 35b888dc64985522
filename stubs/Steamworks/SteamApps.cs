// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the ownership of the game and of
// its downloadable content. SteamAPI.SteamApps is null here, since no Steam client runs; and no
// content is owned or installed.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// What the user owns and has installed.
	/// </summary>
	public class SteamApps
	{
		internal SteamApps()
		{
		}

		/// <summary>
		/// Whether the downloadable content of that app id is installed. None is, here.
		/// </summary>
		public bool BIsDlcInstalled(uint appID)
		{
			return false;
		}

		/// <summary>
		/// Whether the user owns the app of that id. Nothing is owned, here.
		/// </summary>
		public bool BIsSubscribedApp(uint appID)
		{
			return false;
		}
	}
}
