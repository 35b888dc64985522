/*
 * Keeps game entities in a dictionary keyed by their GUID, hands out new GUIDs from a counter, and
 * raises GameEntityRepositoryChange after each successful add or remove. Register, Swap and
 * Unregister are the only paths that change the dictionary. XML persistence covers only the
 * counter, not the entities. BindServices publishes the instance as IGameEntityRepositoryService.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class GameEntityRepository : GameAncillary, IEnumerable<IGameEntity>, IXmlSerializable, IRepositoryService<IGameEntity>, IService, IEnumerable, IGameEntityRepositoryService, IEnumerable<KeyValuePair<ulong, IGameEntity>>
{
	/// <summary>
	/// Next GUID that GenerateGUID returns. It starts at 1, and Register never advances it; only
	/// GenerateGUID and ReadXml change it.
	/// </summary>
	private ulong nextAvailableGameEntityGUID = 1uL;

	private Dictionary<ulong, IGameEntity> entities = new Dictionary<ulong, IGameEntity>();

	public event EventHandler<GameEntityRepositoryChangeEventArgs> GameEntityRepositoryChange;

	IEnumerator<IGameEntity> IEnumerable<IGameEntity>.GetEnumerator()
	{
		foreach (IGameEntity entity in entities.Values)
		{
			yield return entity;
		}
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		// Non-generic enumeration yields KeyValuePair<ulong, IGameEntity> items, not the bare
		// entities that the generic IGameEntity enumerator yields.
		return entities.GetEnumerator();
	}

	public virtual void ReadXml(XmlReader reader)
	{
		// Restores only the counter. ReadStartElement then moves the reader past this element's
		// start tag without reading any entities.
		nextAvailableGameEntityGUID = reader.GetAttribute<ulong>("NextAvailableGameEntityGUID");
		reader.ReadStartElement();
	}

	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString("AssemblyQualifiedName", GetType().AssemblyQualifiedName);
		writer.WriteAttributeString("NextAvailableGameEntityGUID", nextAvailableGameEntityGUID);
	}

	public int Count => entities.Count;

	public IEnumerator GameEntities => entities.Values.GetEnumerator();

	public IGameEntity this[GameEntityGUID guid] => entities[guid];

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		serviceContainer.AddService<IGameEntityRepositoryService>(this);
		yield break;
	}

	public bool Contains(GameEntityGUID guid)
	{
		return entities.ContainsKey(guid);
	}

	public GameEntityGUID GenerateGUID()
	{
		// Returns the current counter and then increments it: with the counter at 5, the caller
		// gets 5 and the next call gets 6.
		GameEntityGUID result = (GameEntityGUID)nextAvailableGameEntityGUID;
		nextAvailableGameEntityGUID += 1uL;
		return result;
	}

	public IEnumerator<KeyValuePair<ulong, IGameEntity>> GetEnumerator()
	{
		return entities.GetEnumerator();
	}

	public IEnumerable<IGameEntityWithWorldPosition> GetEntitiesAtWorldPositionAsEnumerable(WorldPosition worldPosition)
	{
		foreach (KeyValuePair<ulong, IGameEntity> kvp in entities)
		{
			if (kvp.Value is IGameEntityWithWorldPosition)
			{
				IGameEntityWithWorldPosition worldPositionable = kvp.Value as IGameEntityWithWorldPosition;
				if (worldPositionable.WorldPosition == worldPosition)
				{
					yield return worldPositionable;
				}
			}
		}
	}

	public void Register(IGameEntity gameEntity)
	{
		if (gameEntity == null)
		{
			throw new ArgumentNullException("gameEntity");
		}
		// Dictionary.Add throws on a GUID that is already present, and then no event is raised;
		// use Swap to replace an entry.
		entities.Add(gameEntity.GUID, gameEntity);
		OnGameEntityRepositoryChange(GameEntityRepositoryChangeAction.Add, gameEntity.GUID);
	}

	public void Swap(IGameEntity newGameEntity)
	{
		if (newGameEntity == null)
		{
			throw new ArgumentNullException("gameEntity");
		}
		if (entities.ContainsKey(newGameEntity.GUID))
		{
			// Removing first raises a Remove event for the old entry, and Register then raises an
			// Add event for the new one.
			Unregister(newGameEntity.GUID);
		}
		Register(newGameEntity);
	}

	public bool TryGetValue(GameEntityGUID guid, out IGameEntity gameEntity)
	{
		return entities.TryGetValue(guid, out gameEntity);
	}

	public bool TryGetValue<T>(GameEntityGUID guid, out T gameEntity) where T : class, IGameEntity
	{
		IGameEntity entity;
		if (entities.TryGetValue(guid, out entity))
		{
			// An entity that exists but is not a T returns false with a null out value, the same
			// result as a missing GUID.
			gameEntity = (entity as T);
			return gameEntity != null;
		}
		gameEntity = null;
		return false;
	}

	public void Unregister(IGameEntity gameEntity)
	{
		if (gameEntity == null)
		{
			throw new ArgumentNullException("gameEntity");
		}
		Unregister(gameEntity.GUID);
	}

	public void Unregister(GameEntityGUID guid)
	{
		// The event fires only when an entry was actually removed, so unregistering an unknown
		// GUID does nothing.
		if (entities.Remove(guid))
		{
			OnGameEntityRepositoryChange(GameEntityRepositoryChangeAction.Remove, guid);
		}
	}

	private void OnGameEntityRepositoryChange(GameEntityRepositoryChangeAction action, ulong gameEntityGuid)
	{
		if (this.GameEntityRepositoryChange != null)
		{
			this.GameEntityRepositoryChange(this, new GameEntityRepositoryChangeEventArgs(action, gameEntityGuid));
		}
	}
}
