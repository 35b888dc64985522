/*
 * Repository service for Encounter entities, with GUID lookup, membership tests, clearing and
 * unregistering. Its events cover repository changes, disposal, and contender-collection or state
 * changes of any one encounter.
 */
using System;
using System.Collections.Generic;


public interface IEncounterRepositoryService : Cyrotor.Unity.Framework.IService, System.Collections.IEnumerable, System.Collections.Generic.IEnumerable<Encounter>, IRepositoryService<Encounter>
{
	event EventHandler<EncounterRepositoryChangeEventArgs> EncounterRepositoryChange;
	event EventHandler<EncounterDisposedEventArgs> EncounterDisposed;
	event EventHandler<ContenderCollectionChangeEventArgs> OneEncounterContenderCollectionChange;
	event EventHandler<EncounterStateChangeEventArgs> OneEncounterStateChange;

	int Count { get; }
	IGameEntity this[GameEntityGUID guid] { get; }

	void Clear();
	bool Contains(GameEntityGUID guid);

	/// <summary>
	/// Takes a raw ulong, whereas every other lookup here takes a GameEntityGUID.
	/// </summary>
	void OnEncounterDisposed(ulong gameEntityGuid);

	bool TryGetValue(GameEntityGUID guid, out Encounter gameEntity);
	void Unregister(IGameEntity gameEntity);
	void Unregister(GameEntityGUID guid);
}
