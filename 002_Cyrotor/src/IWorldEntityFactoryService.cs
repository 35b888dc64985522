/*
 * Looks up GameObjects by entity GUID, given either as a raw ulong or as a GameEntityGUID, through
 * a count, an indexer and a Try lookup.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public interface IWorldEntityFactoryService : IService
{
	int Count { get; }

	GameObject this[ulong guid] { get; }

	bool Contains(ulong guid);

	bool Contains(GameEntityGUID guid);

	bool TryGetValue(GameEntityGUID guid, out GameObject gameObject);
}
