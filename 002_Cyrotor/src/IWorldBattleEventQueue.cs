/// <summary>
/// Generic queue that accepts WorldBattleEvent&lt;T&gt; items, where T must implement
/// IWorldBattleEventCompliant.
/// </summary>
public interface IWorldBattleEventQueue<T> where T : IWorldBattleEventCompliant
{
	void Enqueue(WorldBattleEvent<T> worldBattleEvent);
}
