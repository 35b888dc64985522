// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the user's statistics and
// achievements. SteamAPI.SteamUserStats is null here, since no Steam client runs; and as no stats
// are ever received, every read and write fails.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// The statistics and achievements of the user, and the global statistics.
	/// </summary>
	public class SteamUserStats
	{
		internal SteamUserStats()
		{
		}

		public bool GetAchievement(string name, ref bool achieved)
		{
			return false;
		}

		public bool GetGlobalStat(string name, ref long data)
		{
			return false;
		}

		public bool GetGlobalStatF(string name, ref double data)
		{
			return false;
		}

		public bool GetStat(string name, ref int data)
		{
			return false;
		}

		public bool GetStatF(string name, ref float data)
		{
			return false;
		}

		/// <summary>
		/// Asks Steam for the user's stats; a UserStatsReceived callback answers. Without a logged-on
		/// user the request is refused.
		/// </summary>
		public bool RequestCurrentStats()
		{
			return false;
		}

		public bool ResetAllStatistics(bool achievementsToo)
		{
			return false;
		}

		public bool SetAchievement(string name)
		{
			return false;
		}

		public bool SetStat(string name, int data)
		{
			return false;
		}

		public bool SetStatF(string name, float data)
		{
			return false;
		}

		public bool StoreStats()
		{
			return false;
		}
	}
}
