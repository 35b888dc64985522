// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the PersonaStateChange callback's message
// and the delegate that receives it. No Steam client runs here, so none is ever posted.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// Called for each PersonaStateChange posted by the Steam client.
	/// </summary>
	public delegate void PersonaStateChangeCallback(ref PersonaStateChange message);

	/// <summary>
	/// Posted when a friend's name, status or avatar changed (m_nChangeFlags: what).
	/// </summary>
	public struct PersonaStateChange
	{
		public ulong m_ulSteamID;
		public int m_nChangeFlags;
	}
}
