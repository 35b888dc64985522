namespace Cyrotor.Unity.Session
{
	/// <summary>
	/// What happened to a lobby member; the values are Steam's member state change flags.
	/// </summary>
	public enum LobbyChatUpdateStateChange
	{
		Entered = 1,
		Left = 2,
		Disconnected = 4,
		Kicked = 8,
		Banned = 16,
	}
}
