// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the SteamServersConnected callback's message
// and the delegate that receives it. No Steam client runs here, so none is ever posted.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// Called for each SteamServersConnected posted by the Steam client.
	/// </summary>
	public delegate void SteamServersConnectedCallback(ref SteamServersConnected message);

	/// <summary>
	/// Posted when the connection to the Steam servers has been made.
	/// </summary>
	public struct SteamServersConnected
	{
	}
}
