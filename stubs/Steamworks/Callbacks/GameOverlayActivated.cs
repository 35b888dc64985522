// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the GameOverlayActivated callback's message
// and the delegate that receives it. No Steam client runs here, so none is ever posted.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// Called for each GameOverlayActivated posted by the Steam client.
	/// </summary>
	public delegate void GameOverlayActivatedCallback(ref GameOverlayActivated message);

	/// <summary>
	/// Posted when the Steam overlay opened or closed.
	/// </summary>
	public struct GameOverlayActivated
	{
		public bool m_bActive;
	}
}
