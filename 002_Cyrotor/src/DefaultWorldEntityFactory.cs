/*
 * Creates and tracks one GameObject per entity in the game's entity repository, keyed by GUID.
 * Load builds objects for the entities already present, one coroutine at a time, and then follows
 * the repository's change event: additions start an instantiation coroutine, and removals destroy
 * the object at once. Each object comes from the mapping service, is parented under this component
 * and ignited as a WorldEntity. When it supports culling and prepares for it, it is also
 * registered with the culling service, and destruction releases and unregisters it. BindServices
 * must finish first, since it supplies the mapping, culling and repository services.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.View;
using Cyrotor.Unity.View.Mapping;
using Cyrotor.Unity.View.Mapping.AddIns;
using UnityEngine;
using WorldGenerator;

public class DefaultWorldEntityFactory : WorldViewTechniqueAncillary, IService, IWorldEntityFactoryService
{
	[Service]
	private IGameService gameService;

	[Ancillary]
	private IGameEntityRepositoryService gameEntityRepository;

	[Ancillary]
	private IWorldEntityCullingService worldEntityCulling;

	[Ancillary]
	private IWorldEntityMappingService worldEntityMapping;

	/// <summary>
	/// Objects created so far, keyed by the game entity GUID as ulong. Contains, TryGetValue and
	/// the indexer read it, and the indexer throws for an unknown GUID.
	/// </summary>
	private Dictionary<ulong, GameObject> worldEntities;

	public int Count
	{
		get
		{
			return worldEntities.Count;
		}
	}

	public GameObject this[ulong guid]
	{
		get
		{
			return worldEntities[guid];
		}
	}

	public DefaultWorldEntityFactory()
	{
		worldEntities = new Dictionary<ulong, GameObject>();
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		base.SetLastError(0, "Waiting for dependancies...");
		// The mapping and culling services are awaited before the game, so both exist before Load
		// instantiates anything.
		IEnumerator coroutine = BindService<IWorldEntityMappingService>(serviceContainer, delegate(IWorldEntityMappingService service)
		{
			worldEntityMapping = service;
		});
		yield return coroutine;
		coroutine = BindService<IWorldEntityCullingService>(serviceContainer, delegate(IWorldEntityCullingService service)
		{
			worldEntityCulling = service;
		});
		yield return coroutine;
		// Only waits for the positioning service to be ready; no reference is kept.
		coroutine = BindService<IGlobalPositionningService>(serviceContainer);
		yield return coroutine;
		gameService = Services.GetService<IGameService>();
		if (gameService == null)
		{
			throw new InvalidOperationException("Invalid null game service.");
		}
		if (gameService.Game == null)
		{
			throw new InvalidOperationException("Invalid null game.");
		}
		// The repository is taken from the game's own service container, not the one passed in.
		coroutine = BindService<IGameEntityRepositoryService>(gameService.Game.Services, delegate(IGameEntityRepositoryService service)
		{
			gameEntityRepository = service;
		});
		yield return coroutine;
		// Registered last, so dependents see the factory only once all four references are set.
		serviceContainer.AddService<IWorldEntityFactoryService>(this);
	}

	public bool Contains(ulong guid)
	{
		return worldEntities.ContainsKey(guid);
	}

	public bool Contains(GameEntityGUID guid)
	{
		// The GameEntityGUID is cast to ulong, the same key used when objects are added.
		return worldEntities.ContainsKey((ulong)guid);
	}

	public override IEnumerator Load()
	{
		yield return base.Load();
		if (gameEntityRepository.Count > 0)
		{
			// Each existing entity is instantiated and awaited before the next one starts.
			foreach (KeyValuePair<ulong, IGameEntity> item in (IEnumerable<KeyValuePair<ulong, IGameEntity>>)gameEntityRepository)
			{
				IEnumerator coroutine = InstanciateWorldEntity(item.Value);
				yield return coroutine;
			}
		}
		gameEntityRepository.GameEntityRepositoryChange += GameEntityRepository_GameEntityRepositoryChange;
	}

	public bool TryGetValue(GameEntityGUID guid, out GameObject gameObject)
	{
		return worldEntities.TryGetValue((ulong)guid, out gameObject);
	}

	public override void Unload()
	{
		// Unsubscribing first stops add and remove events from touching the dictionary while it is
		// torn down.
		if (gameEntityRepository != null)
		{
			gameEntityRepository.GameEntityRepositoryChange -= GameEntityRepository_GameEntityRepositoryChange;
			gameEntityRepository = null;
		}
		using (Dictionary<ulong, GameObject>.Enumerator enumerator = worldEntities.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<ulong, GameObject> current = enumerator.Current;
				GameObject worldEntityGameObject = worldEntities[current.Key];
				// Objects Unity has already destroyed compare equal to null and are skipped.
				if (worldEntityGameObject != null)
				{
					WorldEntity worldEntity = worldEntityGameObject.GetComponent<WorldEntity>();
					if (worldEntity != null)
					{
						// Destroyed at once, as DestroyWorldEntity destroys one, so that none of its parts (its world
						// unit) updates released.
						worldEntity.Release();
						UnityEngine.Object.DestroyImmediate(worldEntity.gameObject);
					}
				}
			}
		}
		worldEntities.Clear();
		worldEntityCulling = null;
		worldEntityMapping = null;
		gameService = null;
	}

	private void GameEntityRepository_GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e)
	{
		if (e.Action == GameEntityRepositoryChangeAction.Add)
		{
			// Instantiation may span frames, so it runs as its own coroutine, and any exception in
			// it goes to a callback that only logs it.
			UnityCoroutine.StartCoroutine(this, InstanciateWorldEntity(e.GameEntityGuid), InstanciateWorldEntity_ExceptionCallback);
		}
		else if (e.Action == GameEntityRepositoryChangeAction.Remove)
		{
			// Removal is synchronous. A GUID whose instantiation is still running has no entry yet
			// and is ignored here.
			DestroyWorldEntity(e.GameEntityGuid);
		}
	}

	private IEnumerator InstanciateWorldEntity(ulong gameEntityGuid)
	{
		// Looks up the entity by GUID; a null result only logs a warning.
		IGameEntity gameEntity = gameEntityRepository[(GameEntityGUID)gameEntityGuid];
		if (gameEntity != null)
		{
			IEnumerator coroutine = InstanciateWorldEntity(gameEntity);
			yield return coroutine;
		}
		else
		{
			Diagnostics.LogWarning("Cannot generate a world entity from a empty game entity.");
		}
	}

	private IEnumerator InstanciateWorldEntity(IGameEntity gameEntity)
	{
		if (gameEntity == null)
		{
			Diagnostics.LogWarning("Cannot generate a world entity from a empty game entity.");
		}
		else
		{
			GameObject worldEntityGameObject = worldEntityMapping.Instantiate(gameEntity);
			// Mapping can return null, and then nothing is tracked for this entity.
			if (worldEntityGameObject != null)
			{
				Transform transform = worldEntityGameObject.transform;
				// Parented under the factory and placed at the origin. The WorldCursor layer is
				// set on the root object only.
				transform.parent = base.transform;
				transform.position = Vector3.zero;
				worldEntityGameObject.layer = LayerMask.NameToLayer(WorldCursor.LayerName);
				WorldEntity worldEntity = worldEntityGameObject.GetComponent<WorldEntity>();
				if (worldEntity != null)
				{
					IEnumerator coroutine = worldEntity.Ignite(gameEntity, base.WorldViewTechnique);
					yield return coroutine;
					// An entity removed from the repository while it ignited found nothing to
					// destroy then, so its object is destroyed here instead of being added.
					if (gameEntityRepository == null || !gameEntityRepository.Contains(gameEntity.GUID))
					{
						worldEntity.Release();
						UnityEngine.Object.DestroyImmediate(worldEntityGameObject);
						yield break;
					}
				}
				// Objects without a WorldEntity component are tracked without ignition.
				// Dictionary.Add throws if the GUID already has an object.
				worldEntities.Add((ulong)gameEntity.GUID, worldEntityGameObject);
				if (worldEntityCulling != null && worldEntity is IWorldEntityWithCulling)
				{
					IWorldEntityWithCulling worldEntityWithCulling = worldEntity as IWorldEntityWithCulling;
					// Registered for culling only when PrepareForCulling returns true; otherwise
					// the object is never culled.
					if (worldEntityWithCulling.PrepareForCulling())
					{
						worldEntityCulling.Register(worldEntityWithCulling);
					}
				}
			}
		}
	}

	private void InstanciateWorldEntity_ExceptionCallback(object sender, CoroutineExceptionEventArgs e)
	{
		Diagnostics.LogError("An exception has occured while initializing a world entity: {0}", e.Exception.ToString());
	}

	private void DestroyWorldEntity(ulong gameEntityGuid)
	{
		if (worldEntities.ContainsKey(gameEntityGuid))
		{
			GameObject worldEntityGameObject = worldEntities[gameEntityGuid];
			WorldEntity worldEntity = worldEntityGameObject.GetComponent<WorldEntity>();
			if (worldEntity != null)
			{
				// Released and unregistered from culling before it is removed and destroyed. An
				// object without a WorldEntity is still removed and destroyed.
				worldEntity.Release();
				if (worldEntityCulling != null && worldEntity is IWorldEntityWithCulling)
				{
					IWorldEntityWithCulling worldEntityWithCulling = worldEntity as IWorldEntityWithCulling;
					worldEntityCulling.Unregister(worldEntityWithCulling);
				}
			}
			worldEntities.Remove(gameEntityGuid);
			UnityEngine.Object.DestroyImmediate(worldEntityGameObject.gameObject);
		}
	}

	private void DestroyWorldEntity_ExceptionCallback(object sender, CoroutineExceptionEventArgs e)
	{
		// Logs the exception text from a failed destroy coroutine.
		Diagnostics.LogError("An exception has occurs while destroying a world entity. {0}", e.Exception.ToString());
	}
}
