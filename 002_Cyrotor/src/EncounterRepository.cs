/*
 * Keeps the game's encounters in a dictionary keyed by GUID and offers itself as the encounter
 * repository service. Register and Unregister add and remove entries and raise
 * EncounterRepositoryChange. They also hook and unhook each encounter's contender and state
 * events, which are raised again with the repository as sender, so listeners subscribe once
 * instead of once per encounter. Clear disposes the encounters; Releasing only drops them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public class EncounterRepository : GameAncillary, IService, IEnumerable, IEnumerable<Encounter>, IEncounterRepositoryService, IRepositoryService<Encounter>
{
	private Dictionary<ulong, Encounter> encounters = new Dictionary<ulong, Encounter>();

	public int Count
	{
		get
		{
			return encounters.Count;
		}
	}

	public IGameEntity this[GameEntityGUID guid]
	{
		get
		{
			// The GUID is used directly as the ulong key. An unknown GUID makes the dictionary
			// throw KeyNotFoundException.
			return encounters[guid];
		}
	}

	public event EventHandler<EncounterRepositoryChangeEventArgs> EncounterRepositoryChange;

	public event EventHandler<EncounterDisposedEventArgs> EncounterDisposed;

	public event EventHandler<ContenderCollectionChangeEventArgs> OneEncounterContenderCollectionChange;

	public event EventHandler<EncounterStateChangeEventArgs> OneEncounterStateChange;

	IEnumerator<Encounter> IEnumerable<Encounter>.GetEnumerator()
	{
		// The typed enumerator yields encounters. The untyped one below yields key/value pairs
		// instead.
		Dictionary<ulong, Encounter>.ValueCollection.Enumerator enumerator = encounters.Values.GetEnumerator();
		while (enumerator.MoveNext())
		{
			yield return enumerator.Current;
		}
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return encounters.GetEnumerator();
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		// Registered only under IEncounterRepositoryService.
		serviceContainer.AddService<IEncounterRepositoryService>(this);
		yield break;
	}

	public void Clear()
	{
		// Disposes every encounter, then empties the dictionary. No change event is raised.
		foreach (KeyValuePair<ulong, Encounter> encounter in encounters)
		{
			encounter.Value.Dispose();
		}
		encounters.Clear();
	}

	public bool Contains(GameEntityGUID guid)
	{
		return encounters.ContainsKey(guid);
	}

	public void Register(Encounter encounter)
	{
		if (encounter == null)
		{
			throw new ArgumentNullException("encounter");
		}
		// Dictionary.Add throws on a duplicate GUID before the event and the subscriptions, so the
		// repository is left unchanged.
		encounters.Add(encounter.GUID, encounter);
		OnEncounterRepositoryChange(EncounterRepositoryChangeAction.Add, encounter.GUID);
		encounter.ContenderCollectionChange += Encounter_ContenderCollectionChange;
		encounter.EncounterStateChange += Encounter_EncounterStateChange;
	}

	public bool TryGetValue(GameEntityGUID guid, out Encounter encounter)
	{
		return encounters.TryGetValue(guid, out encounter);
	}

	public void Unregister(Encounter encounter)
	{
		if (encounter == null)
		{
			throw new ArgumentNullException("encounter");
		}
		// The handlers are unhooked before removal. The GUID overload raises Remove only when the
		// key was present.
		encounter.ContenderCollectionChange -= Encounter_ContenderCollectionChange;
		encounter.EncounterStateChange -= Encounter_EncounterStateChange;
		Unregister(encounter.GUID);
	}

	/// <summary>
	/// Removes by GUID only. The entity's event subscriptions are left as they are.
	/// </summary>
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
		// Remove returns false for an unknown GUID, so no event is raised.
		if (encounters.Remove(guid))
		{
			OnEncounterRepositoryChange(EncounterRepositoryChangeAction.Remove, guid);
		}
	}

	/// <summary>
	/// Only raises EncounterDisposed; the entry stays in the dictionary.
	/// </summary>
	public void OnEncounterDisposed(ulong gameEntityGuid)
	{
		if (this.EncounterDisposed != null)
		{
			this.EncounterDisposed(this, new EncounterDisposedEventArgs(gameEntityGuid));
		}
	}

	protected override void Releasing()
	{
		base.Releasing();
		// Unlike Clear, this empties the dictionary without disposing the encounters.
		encounters.Clear();
	}

	private void OnEncounterRepositoryChange(EncounterRepositoryChangeAction action, ulong gameEntityGuid)
	{
		if (this.EncounterRepositoryChange != null)
		{
			this.EncounterRepositoryChange(this, new EncounterRepositoryChangeEventArgs(action, gameEntityGuid));
		}
	}

	/// <summary>
	/// Passes the encounter's event args through unchanged, with the repository as sender.
	/// </summary>
	private void Encounter_ContenderCollectionChange(object sender, ContenderCollectionChangeEventArgs e)
	{
		if (this.OneEncounterContenderCollectionChange != null)
		{
			this.OneEncounterContenderCollectionChange(this, e);
		}
	}

	private void Encounter_EncounterStateChange(object sender, EncounterStateChangeEventArgs e)
	{
		if (this.OneEncounterStateChange != null)
		{
			this.OneEncounterStateChange(this, e);
		}
	}
}
