// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the ValidateAuthTicketResponse callback's message
// and the delegate that receives it. No Steam client runs here, so none is ever posted.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// Called for each ValidateAuthTicketResponse posted by the Steam client.
	/// </summary>
	public delegate void ValidateAuthTicketResponseCallback(ref ValidateAuthTicketResponse message);

	/// <summary>
	/// Posted to a game server when a player's authentication ticket has been checked.
	/// </summary>
	public struct ValidateAuthTicketResponse
	{
		public SteamID m_SteamID;
		public EAuthSessionResponse m_eAuthSessionResponse;
		public SteamID m_OwnerSteamID;
	}
}
