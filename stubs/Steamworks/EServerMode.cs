// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: how a Steam game server
// authenticates its players.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// The authentication mode of a Steam game server.
	/// </summary>
	public enum EServerMode
	{
		eServerModeInvalid = 0,
		eServerModeNoAuthentication = 1,
		eServerModeAuthentication = 2,
		eServerModeAuthenticationAndSecure = 3,
	}
}
