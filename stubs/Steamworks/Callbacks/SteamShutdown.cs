// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the SteamShutdown callback's message
// and the delegate that receives it. No Steam client runs here, so none is ever posted.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// Called for each SteamShutdown posted by the Steam client.
	/// </summary>
	public delegate void SteamShutdownCallback(ref SteamShutdown message);

	/// <summary>
	/// Posted when the Steam client is about to shut down.
	/// </summary>
	public struct SteamShutdown
	{
	}
}
