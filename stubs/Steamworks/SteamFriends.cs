// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the friends interface (names,
// rich presence, the overlay). No Steam client runs: the user has no friend, and what is set is kept.
namespace Cyrotor.Interop.Steamworks
{
	using System.Collections.Generic;

	/// <summary>
	/// The user's friends, the user's rich presence and the Steam overlay.
	/// </summary>
	public class SteamFriends
	{
		private readonly Dictionary<string, string> richPresence = new Dictionary<string, string>();

		internal SteamFriends()
		{
		}

		/// <summary>
		/// The last web page the overlay was asked to show.
		/// </summary>
		public string OverlayWebPage { get; private set; }

		/// <summary>
		/// Opens the Steam overlay's browser on that page.
		/// </summary>
		public void ActivateGameOverlayToWebPage(string url)
		{
			this.OverlayWebPage = url;
		}

		/// <summary>
		/// The name of a user, known only for the user's friends; "[unknown]" for anyone else.
		/// </summary>
		public string GetFriendPersonaName(SteamID steamIDFriend)
		{
			return "[unknown]";
		}

		/// <summary>
		/// Sets a key of the user's rich presence, shown to friends; an empty value removes the key.
		/// </summary>
		public bool SetRichPresence(string key, string value)
		{
			if (string.IsNullOrEmpty(key))
			{
				return false;
			}

			if (string.IsNullOrEmpty(value))
			{
				this.richPresence.Remove(key);
			}
			else
			{
				this.richPresence[key] = value;
			}

			return true;
		}
	}
}
