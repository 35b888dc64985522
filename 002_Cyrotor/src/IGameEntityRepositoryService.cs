/*
 * Repository of game entities keyed by GUID. It generates GUIDs, looks entities up plainly or as a
 * typed T, swaps in a new entity, unregisters by GUID, and lists entities at a world position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Two IEnumerable&lt;T&gt; instantiations are inherited, so a foreach over a variable of this
/// interface type will not compile until it is cast to one of them.
/// </summary>
public interface IGameEntityRepositoryService : IEnumerable<IGameEntity>, IRepositoryService<IGameEntity>, IService, System.Collections.IEnumerable, System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<ulong, IGameEntity>>
{
	event EventHandler<GameEntityRepositoryChangeEventArgs> GameEntityRepositoryChange;

	int Count { get; }
	IEnumerator GameEntities { get; }
	IGameEntity this[GameEntityGUID guid] { get; }

	bool Contains(GameEntityGUID guid);

	GameEntityGUID GenerateGUID();

	IEnumerable<IGameEntityWithWorldPosition> GetEntitiesAtWorldPositionAsEnumerable(WorldPosition worldPosition);

	void Swap(IGameEntity newGameEntity);

	bool TryGetValue(GameEntityGUID guid, out IGameEntity gameEntity);

	bool TryGetValue<T>(GameEntityGUID guid, out T gameEntity) where T : class, IGameEntity;

	void Unregister(GameEntityGUID guid);
}
