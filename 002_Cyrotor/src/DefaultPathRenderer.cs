/*
 * Renders world paths as pooled marker objects. RenderPath builds one
 * DefaultWorldPathRepresentation per WorldPath and keeps it in a dictionary under that path, then
 * starts its Refresh coroutine. RefreshCurrentPosition and RemovePath find the representation
 * again by the same key. The representations borrow markers back through this class's
 * IPathPointProvider methods, which hand out inactive PathPointInstance objects from per-type
 * pools and take them back by deactivating them. BindServices must run before any rendering,
 * because it builds the pools and fetches the positioning, pathfinding and visibility services
 * that each representation is given.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.View;


public class DefaultPathRenderer : WorldViewTechniqueAncillary, IService, IPathRendererService, IPathPointProvider
{
	public DefaultPathRenderer()
	{
	}

	/// <summary>
	/// One prefab per control-point variation. A requested variation is clamped into this array, so
	/// indexes past the end reuse the last prefab and negative ones reuse the first.
	/// </summary>
	public GameObject[] ControlPointPrefabs;
	public GameObject MovementPointPrefab;
	public GameObject PathPointPrefab;

	/// <summary>
	/// Each representation copies these tints once, when it is constructed, so changing them here
	/// only affects paths created afterwards.
	/// </summary>
	public Color CurrentTurnPathPointColor = Color.white;
	public Color NextTurnsPathPointColor = Color.yellow;
	public Color InvalidPathPointColor = Color.red;


	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);

		yield return base.BindService<IGlobalPositionningService>(serviceContainer,
			delegate(IGlobalPositionningService service) {
				this.globalPositionningService = service;
			});

		// There is one pool per PathPointType value, indexed by the enum's integer value, so the
		// enum values must run from zero without gaps, as they do in PathPointInstance.
		int pathPointTypeCount = System.Enum.GetValues(typeof(PathPointInstance.PathPointType)).Length;
		this.pathPointInstancesPoolByType = new List<PathPointInstance>[pathPointTypeCount];
		for (int index = 0; index < this.pathPointInstancesPoolByType.Length; index++)
		{
			this.pathPointInstancesPoolByType[index] = new List<PathPointInstance>();
		}

		// These game-level services are looked up from the running game, not from
		// serviceContainer, so the game has to exist when binding happens.
		IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
		Diagnostics.Assert(gameService != null && gameService.Game != null);

		this.pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
		Diagnostics.Assert(this.pathfindingService != null);

		this.visibilityService = gameService.Game.Services.GetService<IVisibilityService>();
		Diagnostics.Assert(this.visibilityService != null);

		serviceContainer.AddService<IPathRendererService>(this);
	}


	public override void Unload()
	{
		base.Unload();

		// Clear starts a release for every rendered path and forgets it before the pooled objects
		// are destroyed below.
		this.Clear();

		Diagnostics.Assert(this.pathPointInstancesPoolByType != null);

		for (int typeIndex = 0; typeIndex < this.pathPointInstancesPoolByType.Length; typeIndex++)
		{
			List<PathPointInstance> pathPointInstancesPool = this.pathPointInstancesPoolByType[typeIndex];

			Diagnostics.Assert(pathPointInstancesPool != null);
			for (int index = 0; index < pathPointInstancesPool.Count; index++)
			{
				PathPointInstance pathPointInstance = pathPointInstancesPool[index];

				Diagnostics.Assert(pathPointInstance != null);
				Destroy(pathPointInstance.GameObject);
			}
			pathPointInstancesPool.Clear();
		}

		this.globalPositionningService = null;
		this.pathfindingService = null;
		this.visibilityService = null;
	}


	/// <summary>
	/// Empties the dictionary right away, while the releases run as coroutines, so a later
	/// RenderPath for the same WorldPath builds a fresh representation.
	/// </summary>
	public void Clear()
	{
		foreach (KeyValuePair<WorldPath, DefaultWorldPathRepresentation> kvp in this.renderingPath)
		{
			UnityCoroutine.StartCoroutine(this, kvp.Value.Release(), this.WorldPathRepresentation_Release_ExceptionHandler);
		}
		this.renderingPath.Clear();
	}


	public Color GetCurrentTurnPathPointColor()
	{
		return this.CurrentTurnPathPointColor;
	}


	public Color GetInvalidPathPointColor()
	{
		return this.InvalidPathPointColor;
	}


	public Color GetNextTurnsPathPointColor()
	{
		return this.NextTurnsPathPointColor;
	}


	/// <summary>
	/// An instance counts as free when its Representation is null, which ReleasePathPointInstance
	/// sets. The caller must claim it by setting Representation, or the same instance can be handed
	/// out twice. Control points must also match VariationIndex; other types ignore it. Example: if
	/// the pool holds a busy variation-1 control point and a free variation-0 one, a request for
	/// variation 1 instantiates a new object.
	/// </summary>
	public PathPointInstance GetPathPointInstance(PathPointInstance.PathPointType pathPointType, int variationIndex = 0)
	{
		List<PathPointInstance> pathPointInstancesPool = this.pathPointInstancesPoolByType[(int)pathPointType];

		// First, look for an inactive pathpoint of requested variation, and return it if we find any.
		for (int index = 0; index < pathPointInstancesPool.Count; index++)
		{
			PathPointInstance instance = pathPointInstancesPool[index];

			Diagnostics.Assert(instance != null);
			if (instance.Representation == null)
			{
				if (pathPointType != PathPointInstance.PathPointType.ControlPoint ||
					instance.VariationIndex == variationIndex)
				{
					return instance;
				}
			}
		}

		// No inactive pathpoints were found, instanciate a new one of the right variation.
		PathPointInstance instanciated = null;

		switch (pathPointType)
		{
			case PathPointInstance.PathPointType.MovementPoint:
				instanciated = new PathPointInstance(pathPointType, Instantiate(this.MovementPointPrefab));
				break;
			case PathPointInstance.PathPointType.WorldPosition:
				instanciated = new PathPointInstance(pathPointType, Instantiate(this.PathPointPrefab));
				break;
			case PathPointInstance.PathPointType.ControlPoint:
				// Example: with three prefabs, variation 5 uses index 2, and variation -1 (sent
				// for paths with no control point reached yet) uses index 0.
				GameObject selectedModel = this.ControlPointPrefabs[Mathf.Clamp(variationIndex, 0, this.ControlPointPrefabs.Length - 1)];
				instanciated = new PathPointInstance(pathPointType, Instantiate(selectedModel), variationIndex);
				break;
			case PathPointInstance.PathPointType.TransitionFromWaterToGround:
			case PathPointInstance.PathPointType.TransitionFromGroundToWater:
				IWorldEntityMappingService worldEntityMappingService = this.WorldViewTechnique.Services.GetService<IWorldEntityMappingService>();
				if (worldEntityMappingService != null)
				{
					// The transition markers come from the entity mapping service. If it is
					// missing or returns nothing, null is returned without joining the pool, and
					// callers log an error.
					GameObject gameObject = worldEntityMappingService.Instantiate("DefaultPathRenderer." + pathPointType.ToString(), null, null);
					if (gameObject != null)
					{
						instanciated = new PathPointInstance(pathPointType, gameObject, variationIndex);
					}
				}
				break;
		}

		// New instances join the pool with Representation still null, so they count as free until
		// the caller claims them.
		if (instanciated != null)
		{
			pathPointInstancesPool.Add(instanciated);
		}

		return instanciated;
	}


	/// <summary>
	/// Does nothing for a path that is not already rendered. Otherwise it re-resolves the index of
	/// currentPositionOnPath and passes it to Refresh, which stores the index before redrawing.
	/// </summary>
	public void RefreshCurrentPosition(WorldPath worldPath, WorldPosition currentPositionOnPath)
	{
		DefaultWorldPathRepresentation pathRendering;
		if (this.renderingPath.TryGetValue(worldPath, out pathRendering))
		{
			int currentPosition = this.GetCurrentPosition(worldPath, currentPositionOnPath);
			UnityCoroutine.StartCoroutine(this, pathRendering.Refresh(currentPosition), this.WorldPathRepresentation_Refresh_ExceptionHandler);
		}
	}


	/// <summary>
	/// Hides the object and marks it free. It stays in its pool for reuse and is only destroyed in
	/// Unload.
	/// </summary>
	public void ReleasePathPointInstance(PathPointInstance pathPointInstance)
	{
		Diagnostics.Assert(pathPointInstance != null && pathPointInstance.GameObject != null);

		pathPointInstance.GameObject.SetActive(false);
		pathPointInstance.Representation = null;
	}


	/// <summary>
	/// The key is removed before the release starts, so a RenderPath call made in the meantime
	/// builds a new representation instead of reusing the one being released.
	/// </summary>
	public void RemovePath(WorldPath worldPath)
	{
		DefaultWorldPathRepresentation pathRendering;
		if (this.renderingPath.TryGetValue(worldPath, out pathRendering))
		{
			this.renderingPath.Remove(worldPath);
			UnityCoroutine.StartCoroutine(this, pathRendering.Release(), this.WorldPathRepresentation_Release_ExceptionHandler);
		}
	}


	/// <summary>
	/// An existing representation keeps its stored position index, because currentPositionOnPath is
	/// only used when the representation is first created. In both cases a Refresh coroutine is
	/// started, and overlapping refreshes wait for each other inside the representation.
	/// </summary>
	public void RenderPath(WorldPath worldPath, WorldPosition currentPositionOnPath)
	{
		if (worldPath == null)
		{
			return;
		}

		Diagnostics.Assert(this.renderingPath != null);
		if (!this.renderingPath.ContainsKey(worldPath))
		{
			int currentPosition = this.GetCurrentPosition(worldPath, currentPositionOnPath);
			DefaultWorldPathRepresentation worldPathRendering = new DefaultWorldPathRepresentation(worldPath, this, this.globalPositionningService, this.pathfindingService, this.visibilityService, currentPosition);
			this.renderingPath.Add(worldPath, worldPathRendering);
		}

		Diagnostics.Assert(this.renderingPath[worldPath] != null);
		UnityCoroutine.StartCoroutine(this, this.renderingPath[worldPath].Refresh(), this.WorldPathRepresentation_Refresh_ExceptionHandler);
	}


	/// <summary>
	/// Returns the index of the first entry equal to worldPosition. It returns 0 when the path, its
	/// positions or the position are missing or invalid, or when the position is not on the path.
	/// Example: for positions A, B, C, asking for B gives 1 and asking for D gives 0, so drawing
	/// starts from the path's start.
	/// </summary>
	private int GetCurrentPosition(WorldPath worldPath, WorldPosition worldPosition)
	{
		if (worldPath == null || worldPath.WorldPositions == null || !worldPosition.IsValid)
		{
			return 0;
		}

		for (int index = 0; index < worldPath.WorldPositions.Length; index++)
		{
			if (worldPath.WorldPositions[index] == worldPosition)
			{
				return index;
			}
		}

		return 0;
	}


	/// <summary>
	/// Coroutine exceptions end up logged here rather than reaching the caller of RenderPath or
	/// RefreshCurrentPosition.
	/// </summary>
	private void WorldPathRepresentation_Refresh_ExceptionHandler(object sender, CoroutineExceptionEventArgs e)
	{
		Diagnostics.LogError("The path renderer has caught an exception while refreshing: {0}", new object[] { e.Exception.ToString() });
	}


	private void WorldPathRepresentation_Release_ExceptionHandler(object sender, CoroutineExceptionEventArgs e)
	{
		Diagnostics.LogError("The path renderer has caught an exception while releasing: {0}", new object[] { e.Exception.ToString() });
	}


	// Field
	private Dictionary<WorldPath, DefaultWorldPathRepresentation> renderingPath = new Dictionary<WorldPath, DefaultWorldPathRepresentation>();
	private IGlobalPositionningService globalPositionningService;
	private IPathfindingService pathfindingService;
	private IVisibilityService visibilityService;
	/// <summary>
	/// Indexed by (int)PathPointType. Each list holds every instance created of that type, free or
	/// in use, until Unload destroys them.
	/// </summary>
	private List<PathPointInstance>[] pathPointInstancesPoolByType;
}
