// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the UserStatsReceived callback's message
// and the delegate that receives it. No Steam client runs here, so none is ever posted.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// Called for each UserStatsReceived posted by the Steam client.
	/// </summary>
	public delegate void UserStatsReceivedCallback(ref UserStatsReceived message);

	/// <summary>
	/// Posted when the user's statistics and achievements have been received.
	/// </summary>
	public struct UserStatsReceived
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}
}
