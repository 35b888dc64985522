/// <summary>
/// Exposes an IGameServer and a parameterless Launch method.
/// </summary>
public interface IGameServerLauncher
{
	IGameServer GameServer { get; }

	void Launch();
}
