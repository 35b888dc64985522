/*
 * A repository of MapBoost entities keyed by GUID, with a count, lookups, per-empire enumeration,
 * unregistering and a change event.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// This interface is both IEnumerable&lt;MapBoost&gt; and IEnumerable&lt;KeyValuePair&lt;ulong,
/// MapBoost&gt;&gt;, so a foreach written directly over it will not compile. Cast it to one of
/// those interfaces first, or use AsEnumerable.
/// </summary>
public interface IMapBoostRepositoryService : IService, IEnumerable, IRepositoryService<MapBoost>, IEnumerable<MapBoost>, IEnumerable<KeyValuePair<ulong, MapBoost>>
{
	int Count { get; }

	/// <summary>
	/// The indexer yields an IGameEntity, while TryGetValue yields a MapBoost without a cast.
	/// </summary>
	IGameEntity this[GameEntityGUID guid] { get; }

	event EventHandler<MapBoostRepositoryChangeEventArgs> MapBoostRepositoryChange;

	IEnumerable<MapBoost> AsEnumerable(int empireIndex);

	bool Contains(GameEntityGUID guid);

	bool TryGetValue(GameEntityGUID guid, out MapBoost gameEntity);

	void Unregister(IGameEntity gameEntity);

	void Unregister(GameEntityGUID guid);
}
