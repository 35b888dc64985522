// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the SteamServersDisconnected callback's message
// and the delegate that receives it. No Steam client runs here, so none is ever posted.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// Called for each SteamServersDisconnected posted by the Steam client.
	/// </summary>
	public delegate void SteamServersDisconnectedCallback(ref SteamServersDisconnected message);

	/// <summary>
	/// Posted when the connection to the Steam servers has been lost.
	/// </summary>
	public struct SteamServersDisconnected
	{
		public EResult m_eResult;
	}
}
