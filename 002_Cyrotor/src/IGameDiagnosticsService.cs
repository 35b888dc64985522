using Cyrotor.Unity.Framework;

/// <summary>
/// Service that reports the state of the game a client runs at the end of a turn, so that the
/// host can find the clients that no longer run the same game.
/// </summary>
public interface IGameDiagnosticsService : IService
{
	/// <summary>
	/// A short checksum of the state of the game.
	/// </summary>
	string ComputeChecksum();

	/// <summary>
	/// Writes the state of the game down (the context tells when) and gives back what was written.
	/// </summary>
	string Dump(string context);
}
