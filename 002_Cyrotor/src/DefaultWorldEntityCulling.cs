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

/// <summary>
/// Hides registered entities outside the camera view each frame and publishes the visible ones
/// grouped by concrete runtime type.
/// </summary>
public class DefaultWorldEntityCulling : WorldViewTechniqueAncillary, IService, IWorldEntityCullingService
{
	private EventHandler<WorldEntityCullingUpdateEventArgs> worldEntityCullingUpdate;

	/// <summary>
	/// Viewport-space range an entity position must fall inside to stay visible; the default spans
	/// x from -0.1 to 1.1 and y from -0.2 to 1.0, so entities slightly past the screen edges stay
	/// visible.
	/// </summary>
	public Bounds ViewportBounds;

	/// <summary>
	/// One shared instance is raised every frame; it carries no data, so listeners read results
	/// through TryGetVisibleEntities.
	/// </summary>
	private readonly WorldEntityCullingUpdateEventArgs worldEntityCullingUpdateEventArgs;

	/// <summary>
	/// Registered entities bucketed by the world patch their position fell in when registered or
	/// touched; each entity sits in at most one bucket.
	/// </summary>
	private Dictionary<WorldPatch, List<IWorldEntityWithCulling>> @set;

	/// <summary>
	/// Rebuilt every frame; lists are cleared rather than removed, so a type seen once keeps an
	/// empty entry afterwards.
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
		CameraService = null;
		GlobalPositionningService = null;
		using (Dictionary<WorldPatch, List<IWorldEntityWithCulling>>.Enumerator enumerator = @set.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<WorldPatch, List<IWorldEntityWithCulling>> current = enumerator.Current;
				current.Value.Clear();
			}
		}
		@set.Clear();
		@set = null;
		using (Dictionary<Type, List<IWorldEntityWithCulling>>.Enumerator enumerator2 = visibleSet.GetEnumerator())
		{
			while (enumerator2.MoveNext())
			{
				KeyValuePair<Type, List<IWorldEntityWithCulling>> current2 = enumerator2.Current;
				current2.Value.Clear();
			}
		}
		visibleSet.Clear();
		base.Unload();
	}

	/// <summary>
	/// Runs in LateUpdate so positions moved during Update are culled with their final values for
	/// the frame.
	/// </summary>
	protected virtual void LateUpdate()
	{
		if (CameraService == null)
		{
			return;
		}
		// Lists are cleared before rebuilding; a ReadOnlyCollection handed out earlier wraps the
		// same list and so changes with it.
		using (Dictionary<Type, List<IWorldEntityWithCulling>>.ValueCollection.Enumerator enumerator = visibleSet.Values.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				List<IWorldEntityWithCulling> current = enumerator.Current;
				current.Clear();
			}
		}
		using (Dictionary<WorldPatch, List<IWorldEntityWithCulling>>.Enumerator enumerator2 = @set.GetEnumerator())
		{
			while (enumerator2.MoveNext())
			{
				KeyValuePair<WorldPatch, List<IWorldEntityWithCulling>> current2 = enumerator2.Current;
				WorldPatch key = current2.Key;
				// A patch not visible last frame hides all of its entities without a per-entity
				// camera test.
				if (!key.LastFrameVisibility)
				{
					for (int i = 0; i < current2.Value.Count; i++)
					{
						IWorldEntityWithCulling worldEntityWithCulling = current2.Value[i];
						worldEntityWithCulling.Visible = false;
					}
					continue;
				}
				for (int j = 0; j < current2.Value.Count; j++)
				{
					IWorldEntityWithCulling worldEntityWithCulling2 = current2.Value[j];
					Transform transform = worldEntityWithCulling2.Transform;
					// Entities whose transform is gone are skipped and keep their previous Visible
					// value.
					if (!(transform == null))
					{
						Vector3 vector = CameraService.Camera.WorldToViewportPoint(transform.position);
						// z below zero means the point is behind the camera, where x and y would
						// otherwise mirror back into range.
						if (vector.z < 0f || vector.x < ViewportBounds.min.x || vector.x > ViewportBounds.max.x || vector.y < ViewportBounds.min.y || vector.y > ViewportBounds.max.y)
						{
							worldEntityWithCulling2.Visible = false;
							continue;
						}
						worldEntityWithCulling2.Visible = true;
						// Grouped by the exact runtime type, so TryGetVisibleEntities<T> only
						// finds entities whose concrete type is T, not subclasses.
						Type type = worldEntityWithCulling2.GetType();
						List<IWorldEntityWithCulling> value;
						if (!visibleSet.TryGetValue(type, out value))
						{
							value = new List<IWorldEntityWithCulling>();
							visibleSet.Add(type, value);
						}
						value.Add(worldEntityWithCulling2);
					}
				}
			}
		}
		if (this.worldEntityCullingUpdate != null)
		{
			this.worldEntityCullingUpdate(this, worldEntityCullingUpdateEventArgs);
		}
	}

	/// <summary>
	/// Entities whose position maps to no patch are not tracked and are never culled.
	/// </summary>
	void IWorldEntityCullingService.Register(IWorldEntityWithCulling worldEntity)
	{
		if (worldEntity == null)
		{
			throw new ArgumentNullException("worldEntity");
		}
		WorldPatch worldPatch = GlobalPositionningService.GetWorldPatch(worldEntity.WorldPosition);
		if (worldPatch != null)
		{
			List<IWorldEntityWithCulling> value;
			if (!@set.TryGetValue(worldPatch, out value))
			{
				value = new List<IWorldEntityWithCulling>();
				@set.Add(worldPatch, value);
			}
			if (!value.Contains(worldEntity))
			{
				value.Add(worldEntity);
			}
		}
	}

	/// <summary>
	/// Moves an entity to the patch of its current position; nothing happens when it is already in
	/// that patch or the position maps to no patch.
	/// </summary>
	void IWorldEntityCullingService.Touch(IWorldEntityWithCulling worldEntity)
	{
		if (worldEntity == null)
		{
			throw new ArgumentNullException("worldEntity");
		}
		WorldPatch worldPatch = GlobalPositionningService.GetWorldPatch(worldEntity.WorldPosition);
		if (!(worldPatch != null))
		{
			return;
		}
		List<IWorldEntityWithCulling> value;
		if (@set.TryGetValue(worldPatch, out value))
		{
			if (value.Contains(worldEntity))
			{
				return;
			}
		}
		else
		{
			value = new List<IWorldEntityWithCulling>();
			@set.Add(worldPatch, value);
		}
		// Removes the entity from its old bucket, stopping at the first match since an entity is
		// kept in one bucket only.
		using (Dictionary<WorldPatch, List<IWorldEntityWithCulling>>.Enumerator enumerator = @set.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<WorldPatch, List<IWorldEntityWithCulling>> current = enumerator.Current;
				int num = current.Value.IndexOf(worldEntity);
				if (num != -1)
				{
					current.Value.RemoveAt(num);
					break;
				}
			}
		}
		value.Add(worldEntity);
	}

	bool IWorldEntityCullingService.TryGetVisibleEntities<T>(out ReadOnlyCollection<IWorldEntityWithCulling> collection)
	{
		List<IWorldEntityWithCulling> value;
		if (visibleSet.TryGetValue(typeof(T), out value))
		{
			collection = value.AsReadOnly();
			return true;
		}
		collection = null;
		return false;
	}

	/// <summary>
	/// Only the first bucket holding the entity is searched to the match; unknown entities are
	/// ignored.
	/// </summary>
	void IWorldEntityCullingService.Unregister(IWorldEntityWithCulling worldEntity)
	{
		using (Dictionary<WorldPatch, List<IWorldEntityWithCulling>>.Enumerator enumerator = @set.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<WorldPatch, List<IWorldEntityWithCulling>> current = enumerator.Current;
				int num = current.Value.IndexOf(worldEntity);
				if (num != -1)
				{
					current.Value.RemoveAt(num);
					break;
				}
			}
		}
	}
}
