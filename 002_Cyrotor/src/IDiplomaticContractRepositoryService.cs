/*
 * Read side of the DiplomaticContract repository, with a count, GUID membership tests, predicate
 * search and GUID lookups. It raises an event on repository changes, and enumeration yields pairs
 * keyed by ulong.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;


public interface IDiplomaticContractRepositoryService : IService, System.Collections.IEnumerable, System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<ulong, DiplomaticContract>>
{
	event EventHandler<DiplomaticContractRepositoryChangeEventArgs> DiplomaticContractRepositoryChange;

	int Count { get; }
	/// <summary>
	/// The indexer returns a plain IGameEntity, while TryGetValue gives a typed DiplomaticContract,
	/// so indexer callers must cast.
	/// </summary>
	IGameEntity this[GameEntityGUID guid] { get; }

	bool Contains(GameEntityGUID guid);

	IEnumerable<DiplomaticContract> FindAll(Predicate<DiplomaticContract> match);

	bool TryGetValue(GameEntityGUID guid, out DiplomaticContract gameEntity);
}
