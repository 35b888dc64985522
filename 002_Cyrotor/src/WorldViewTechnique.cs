using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

/// <summary>
/// A way of drawing the world, held by a prefab the world view instantiates: it gives the patch
/// size the world controller cuts the map into, the renderers put on each patch, the camera and
/// movement settings, and a service container for its ancillaries (the components of its object
/// and of its children), which it ignites, loads, unloads and releases.
/// </summary>
public class WorldViewTechnique : Cyrotor.Unity.Framework.Behaviour, IServiceContainer
{
	/// <summary>
	/// The name the world view asks for (an empty one stands for the object's name).
	/// </summary>
	public string TechniqueName = string.Empty;

	public int HexaRowPerPatch = 16;

	public int HexaColumnPerPatch = 16;

	/// <summary>
	/// The full names of the patch renderers put on every patch of the world, in drawing order.
	/// </summary>
	public string[] PatchRendererTypeNames = new string[0];

	public WorldMovementSettings WorldMovementSettings = new WorldMovementSettings();

	public CameraSettings CameraSettings = new CameraSettings();

	private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

	private readonly List<WorldViewTechniqueAncillary> ancillaries = new List<WorldViewTechniqueAncillary>();

	public StaticString Name
	{
		get
		{
			return new StaticString(string.IsNullOrEmpty(this.TechniqueName) ? base.name : this.TechniqueName);
		}
	}

	public IServiceContainer Services
	{
		get
		{
			return this;
		}
	}

	public WorldView WorldView { get; private set; }

	public WorldController WorldController { get; private set; }

	public bool HasBeenInitialized { get; private set; }

	public bool HasBeenLoaded { get; private set; }

	public void AddService<T>(T service) where T : class
	{
		if (service == null)
		{
			throw new ArgumentNullException("service");
		}
		this.services[typeof(T)] = service;
	}

	public T GetService<T>() where T : class
	{
		object service;
		if (this.services.TryGetValue(typeof(T), out service))
		{
			return service as T;
		}
		return null;
	}

	/// <summary>
	/// Joins the technique to the world view, then hands itself to each of its ancillaries and
	/// ignites them, in the order of the object's hierarchy.
	/// </summary>
	public IEnumerator Ignite(WorldView worldView)
	{
		if (worldView == null)
		{
			throw new ArgumentNullException("worldView");
		}
		if (this.HasBeenInitialized)
		{
			yield break;
		}
		this.WorldView = worldView;
		this.WorldController = worldView.WorldController;
		yield return this.OnIgnite();
		this.ancillaries.Clear();
		this.ancillaries.AddRange(base.GetComponentsInChildren<WorldViewTechniqueAncillary>(true));
		for (int index = 0; index < this.ancillaries.Count; index++)
		{
			this.ancillaries[index].WorldViewTechnique = this;
			yield return this.ancillaries[index].Ignite(this);
		}
		this.HasBeenInitialized = true;
	}

	/// <summary>
	/// Loads the technique's own data, then its ancillaries, then puts its renderers on every
	/// patch of the world controller.
	/// </summary>
	public IEnumerator Load()
	{
		if (!this.HasBeenInitialized)
		{
			throw new InvalidOperationException("The technique has not been ignited.");
		}
		yield return this.OnLoad();
		for (int index = 0; index < this.ancillaries.Count; index++)
		{
			yield return this.ancillaries[index].Load();
		}
		WorldPatch[] worldPatches = (this.WorldController != null) ? this.WorldController.WorldPatches : null;
		if (worldPatches != null)
		{
			for (int index = 0; index < this.PatchRendererTypeNames.Length; index++)
			{
				Type patchRendererType = Type.GetType(this.PatchRendererTypeNames[index], false);
				if (patchRendererType == null)
				{
					Diagnostics.LogWarning("The patch renderer type '{0}' is unknown.", this.PatchRendererTypeNames[index]);
					continue;
				}
				foreach (WorldPatch worldPatch in worldPatches)
				{
					if (worldPatch != null)
					{
						worldPatch.AddPatchRenderer(patchRendererType, this);
					}
				}
			}
		}
		this.HasBeenLoaded = true;
	}

	/// <summary>
	/// Unloads the ancillaries, last loaded first.
	/// </summary>
	public void UnloadAncillaries()
	{
		for (int index = this.ancillaries.Count - 1; index >= 0; index--)
		{
			if (this.ancillaries[index].HasBeenLoaded)
			{
				this.ancillaries[index].Unload();
			}
		}
	}

	public void Unload()
	{
		this.OnUnload();
		this.HasBeenLoaded = false;
	}

	/// <summary>
	/// Releases the ancillaries, last ignited first, and forgets the services and the world view.
	/// </summary>
	public void Release()
	{
		for (int index = this.ancillaries.Count - 1; index >= 0; index--)
		{
			this.ancillaries[index].Release();
			this.ancillaries[index].WorldViewTechnique = null;
		}
		this.ancillaries.Clear();
		this.services.Clear();
		this.WorldController = null;
		this.WorldView = null;
		this.HasBeenInitialized = false;
	}

	/// <summary>
	/// Override to prepare what the ancillaries need before they are ignited.
	/// </summary>
	protected virtual IEnumerator OnIgnite()
	{
		yield break;
	}

	/// <summary>
	/// Override to load the technique's own data before its ancillaries.
	/// </summary>
	protected virtual IEnumerator OnLoad()
	{
		yield break;
	}

	protected virtual void OnUnload()
	{
	}
}
