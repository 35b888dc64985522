/*
 * Sorts registered world entities into per-patch lists and, once per frame in LateUpdate, marks
 * each one visible or hidden. Entities in patches that were not visible last frame are all hidden;
 * the rest are projected through the camera and tested against a padded viewport rectangle.
 * Entities found visible are also gathered into per-type lists that TryGetVisibleEntities exposes,
 * after which the WorldEntityCullingUpdate event fires. Register, Touch and Unregister keep the
 * patch lists in step with entity positions, using the positioning service bound in BindServices;
 * the camera comes from Load, and until then LateUpdate does nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using UnityEngine;
using WorldGenerator;

public class DefaultWorldEntityCulling : WorldViewTechniqueAncillary, IService, IWorldEntityCullingService
{
	private EventHandler<WorldEntityCullingUpdateEventArgs> worldEntityCullingUpdate;

	/// <summary>
	/// Viewport-space rectangle a projected position must fall inside to count as visible. Only x
	/// and y are compared against it; z is tested against zero separately.
	/// </summary>
	public Bounds ViewportBounds;

	/// <summary>
	/// One args instance is reused for every raise and carries no data, so listeners read results
	/// through TryGetVisibleEntities.
	/// </summary>
	private readonly WorldEntityCullingUpdateEventArgs worldEntityCullingUpdateEventArgs;

	/// <summary>
	/// Entities grouped by the world patch their position fell in when they were registered or last
	/// touched.
	/// </summary>
	private Dictionary<WorldPatch, List<IWorldEntityWithCulling>> @set;

	/// <summary>
	/// Entities that passed the latest LateUpdate test, keyed by concrete runtime type.
	/// </summary>
	private Dictionary<Type, List<IWorldEntityWithCulling>> visibleSet;

	private ICameraService CameraService
	{
		get;
		set;
	}

	private IGlobalPositionningService GlobalPositionningService
	{
		get;
		set;
	}

	public event EventHandler<WorldEntityCullingUpdateEventArgs> WorldEntityCullingUpdate
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			worldEntityCullingUpdate += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			worldEntityCullingUpdate -= value;
		}
	}

	public DefaultWorldEntityCulling()
	{
		// A center of (0.5, 0.4) and a size of 1.2 give x from -0.1 to 1.1 and y from -0.2 to 1.0.
		// A point at viewport (1.05, 0.95) still counts as visible, while one at y -0.25 does not.
		ViewportBounds = new Bounds(new Vector3(0.5f, 0.4f), new Vector3(1.2f, 1.2f));
		worldEntityCullingUpdateEventArgs = new WorldEntityCullingUpdateEventArgs();
		@set = new Dictionary<WorldPatch, List<IWorldEntityWithCulling>>();
		visibleSet = new Dictionary<Type, List<IWorldEntityWithCulling>>();
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		if (WorldViewTechnique == null)
		{
			throw new InvalidOperationException("Invalid null technique.");
		}
		IEnumerator coroutine = BindService<IGlobalPositionningService>(serviceContainer, delegate(IGlobalPositionningService service)
		{
			GlobalPositionningService = service;
		});
		yield return coroutine;
		// Registered only after the positioning service is bound, so dependents such as the
		// factory can call Register and have patches resolved.
		serviceContainer.AddService<IWorldEntityCullingService>(this);
	}

	public override IEnumerator Load()
	{
		yield return base.Load();
		CameraService = Services.GetService<ICameraService>();
		Diagnostics.Assert(CameraService != null);
	}

	public override void Unload()
	{
		// Clearing the camera makes LateUpdate return early from now on, which keeps it away from
		// the patch dictionary that is dropped below.
		CameraService = null;
		GlobalPositionningService = null;
		using (Dictionary<WorldPatch, List<IWorldEntityWithCulling>>.Enumerator enumerator = @set.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<WorldPatch, List<IWorldEntityWithCulling>> patchEntry = enumerator.Current;
				patchEntry.Value.Clear();
			}
		}
		@set.Clear();
		@set = null;
		using (Dictionary<Type, List<IWorldEntityWithCulling>>.Enumerator visibleSetEnumerator = visibleSet.GetEnumerator())
		{
			while (visibleSetEnumerator.MoveNext())
			{
				KeyValuePair<Type, List<IWorldEntityWithCulling>> visibleEntry = visibleSetEnumerator.Current;
				visibleEntry.Value.Clear();
			}
		}
		visibleSet.Clear();
		base.Unload();
	}

	protected virtual void LateUpdate()
	{
		// Null before Load and after Unload; returning here leaves every entity's Visible flag as
		// it was.
		if (CameraService == null)
		{
			return;
		}
		// Lists are emptied, not removed, so a type seen once keeps its entry, and
		// TryGetVisibleEntities still returns true for it with an empty collection.
		using (Dictionary<Type, List<IWorldEntityWithCulling>>.ValueCollection.Enumerator enumerator = visibleSet.Values.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				List<IWorldEntityWithCulling> visibleEntities = enumerator.Current;
				visibleEntities.Clear();
			}
		}
		using (Dictionary<WorldPatch, List<IWorldEntityWithCulling>>.Enumerator patchEnumerator = @set.GetEnumerator())
		{
			while (patchEnumerator.MoveNext())
			{
				KeyValuePair<WorldPatch, List<IWorldEntityWithCulling>> patchEntry = patchEnumerator.Current;
				WorldPatch worldPatch = patchEntry.Key;
				// A patch that was not visible last frame hides all its entities without
				// projecting any of them.
				if (!worldPatch.LastFrameVisibility)
				{
					for (int i = 0; i < patchEntry.Value.Count; i++)
					{
						IWorldEntityWithCulling worldEntityWithCulling = patchEntry.Value[i];
						worldEntityWithCulling.Visible = false;
					}
					continue;
				}
				for (int j = 0; j < patchEntry.Value.Count; j++)
				{
					IWorldEntityWithCulling entity = patchEntry.Value[j];
					Transform transform = entity.Transform;
					// Entities without a Transform are skipped and keep their previous Visible
					// value.
					if (!(transform == null))
					{
						Vector3 viewportPoint = CameraService.Camera.WorldToViewportPoint(transform.position);
						// Negative z means the point is behind the camera, so the entity is hidden
						// even if x and y land inside the rectangle.
						if (viewportPoint.z < 0f || viewportPoint.x < ViewportBounds.min.x || viewportPoint.x > ViewportBounds.max.x || viewportPoint.y < ViewportBounds.min.y || viewportPoint.y > ViewportBounds.max.y)
						{
							entity.Visible = false;
							continue;
						}
						entity.Visible = true;
						// Keyed by the exact runtime type, so TryGetVisibleEntities<T> finds only
						// entities whose class is T itself, not a base type or an interface.
						Type type = entity.GetType();
						List<IWorldEntityWithCulling> entitiesOfType;
						if (!visibleSet.TryGetValue(type, out entitiesOfType))
						{
							entitiesOfType = new List<IWorldEntityWithCulling>();
							visibleSet.Add(type, entitiesOfType);
						}
						entitiesOfType.Add(entity);
					}
				}
			}
		}
		if (this.worldEntityCullingUpdate != null)
		{
			this.worldEntityCullingUpdate(this, worldEntityCullingUpdateEventArgs);
		}
	}

	void IWorldEntityCullingService.Register(IWorldEntityWithCulling worldEntity)
	{
		if (worldEntity == null)
		{
			throw new ArgumentNullException("worldEntity");
		}
		// An entity whose position maps to no patch is not stored and is never culled.
		WorldPatch worldPatch = GlobalPositionningService.GetWorldPatch(worldEntity.WorldPosition);
		if (worldPatch != null)
		{
			List<IWorldEntityWithCulling> patchEntities;
			if (!@set.TryGetValue(worldPatch, out patchEntities))
			{
				patchEntities = new List<IWorldEntityWithCulling>();
				@set.Add(worldPatch, patchEntities);
			}
			if (!patchEntities.Contains(worldEntity))
			{
				patchEntities.Add(worldEntity);
			}
		}
	}

	void IWorldEntityCullingService.Touch(IWorldEntityWithCulling worldEntity)
	{
		if (worldEntity == null)
		{
			throw new ArgumentNullException("worldEntity");
		}
		WorldPatch worldPatch = GlobalPositionningService.GetWorldPatch(worldEntity.WorldPosition);
		// With no patch at the new position, the entity stays in whatever list already holds it.
		if (!(worldPatch != null))
		{
			return;
		}
		List<IWorldEntityWithCulling> patchEntities;
		if (@set.TryGetValue(worldPatch, out patchEntities))
		{
			if (patchEntities.Contains(worldEntity))
			{
				return;
			}
		}
		else
		{
			patchEntities = new List<IWorldEntityWithCulling>();
			@set.Add(worldPatch, patchEntities);
		}
		// Removes the entity from the first list that holds it, its old patch, before adding it to
		// the new one. The new list was just found without it, so it is unaffected.
		using (Dictionary<WorldPatch, List<IWorldEntityWithCulling>>.Enumerator enumerator = @set.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<WorldPatch, List<IWorldEntityWithCulling>> patchEntry = enumerator.Current;
				int entityIndex = patchEntry.Value.IndexOf(worldEntity);
				if (entityIndex != -1)
				{
					patchEntry.Value.RemoveAt(entityIndex);
					break;
				}
			}
		}
		patchEntities.Add(worldEntity);
	}

	/// <summary>
	/// Returns a read-only wrapper over the live list, which the next LateUpdate clears and
	/// refills.
	/// </summary>
	bool IWorldEntityCullingService.TryGetVisibleEntities<T>(out ReadOnlyCollection<IWorldEntityWithCulling> collection)
	{
		List<IWorldEntityWithCulling> visibleEntities;
		if (visibleSet.TryGetValue(typeof(T), out visibleEntities))
		{
			collection = visibleEntities.AsReadOnly();
			return true;
		}
		collection = null;
		return false;
	}

	void IWorldEntityCullingService.Unregister(IWorldEntityWithCulling worldEntity)
	{
		// Removes only the first occurrence found and then stops; an entity held in no list is
		// ignored.
		using (Dictionary<WorldPatch, List<IWorldEntityWithCulling>>.Enumerator enumerator = @set.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<WorldPatch, List<IWorldEntityWithCulling>> patchEntry = enumerator.Current;
				int entityIndex = patchEntry.Value.IndexOf(worldEntity);
				if (entityIndex != -1)
				{
					patchEntry.Value.RemoveAt(entityIndex);
					break;
				}
			}
		}
	}
}
