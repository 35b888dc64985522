namespace Cyrotor.Unity.Debug
{
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// The manager that the game's debug manager derives from; it adds nothing to <see cref="Manager"/>
	/// that the game uses.
	/// </summary>
	public class DebugManager : Manager
	{
	}
}
