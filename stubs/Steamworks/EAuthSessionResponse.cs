// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the answer of Steam to a game
// server that validated a player's authentication ticket.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// The outcome of an authentication ticket's validation.
	/// </summary>
	public enum EAuthSessionResponse
	{
		k_EAuthSessionResponseOK = 0,
		k_EAuthSessionResponseUserNotConnectedToSteam = 1,
	}
}
