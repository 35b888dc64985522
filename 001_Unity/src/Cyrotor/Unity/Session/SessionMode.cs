namespace Cyrotor.Unity.Session
{
	/// <summary>
	/// How a session is played. Single, SinglePlayer and Hotseat are played on one computer and
	/// need no lobby; the others gather players in a Steam lobby.
	/// </summary>
	public enum SessionMode
	{
		Single,
		SinglePlayer,
		Hotseat,
		Private,
		Protected,
		Public,
		LAN,
		Host,
		Multi,
		Faction,
		Diplomacy,
		Kaiserpot,
		FreeForAll,
	}
}
