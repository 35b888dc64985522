/// <summary>
/// Exposes an IGameClient and a parameterless Launch method.
/// </summary>
public interface IGameClientLauncher
{
	IGameClient GameClient { get; }
	void Launch();
}
