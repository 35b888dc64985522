// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the CreateItem callback's message
// and the delegate that receives it. No Steam client runs here, so none is ever posted.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// Called when the call that returned the registered handle completes (ioFailure: the call failed on the way).
	/// </summary>
	public delegate void CreateItemCallback(ref CreateItem message, bool ioFailure);

	/// <summary>
	/// The result of SteamUGC.CreateItem: the new workshop item's id.
	/// </summary>
	public struct CreateItem
	{
		public EResult m_eResult;
		public ulong m_nPublishedFileId;
		public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
	}
}
