// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the SubmitItemUpdate callback's message
// and the delegate that receives it. No Steam client runs here, so none is ever posted.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// Called when the call that returned the registered handle completes (ioFailure: the call failed on the way).
	/// </summary>
	public delegate void SubmitItemUpdateCallback(ref SubmitItemUpdate message, bool ioFailure);

	/// <summary>
	/// The result of SteamUGC.SubmitItemUpdate.
	/// </summary>
	public struct SubmitItemUpdate
	{
		public EResult m_eResult;
		public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
	}
}
