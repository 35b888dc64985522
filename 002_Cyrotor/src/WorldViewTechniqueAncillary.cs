using System;
using System.Collections;
using Cyrotor.Unity.Framework;

/// <summary>
/// A component of a world view technique's object that serves the technique: the technique hands
/// itself over, ignites it with its own service container, then loads and unloads it with the
/// world.
/// </summary>
public class WorldViewTechniqueAncillary : Ancillary
{
	public WorldViewTechnique WorldViewTechnique { get; internal set; }

	public bool HasBeenLoaded { get; private set; }

	/// <summary>
	/// Override to build what the ancillary draws once the world's patches exist.
	/// </summary>
	public virtual IEnumerator Load()
	{
		this.HasBeenLoaded = true;
		yield break;
	}

	/// <summary>
	/// Override to drop what Load built.
	/// </summary>
	public virtual void Unload()
	{
		this.HasBeenLoaded = false;
	}
}
